using System;
using System.Collections.Generic;
using Protocols;
using ProtoBuf;

namespace GameLib
{
    /// <summary>Items attached to a mail message.</summary>
    [ProtoContract]
    public class MailAttach
    {
        [ProtoMember(1)] public List<stItemInfo> lstAttachItems = new List<stItemInfo>();
    }

    /// <summary>A mail message, for all players (MsgCenterGrain) or for one (the player's messages).</summary>
    [ProtoContract]
    public class MsgItem
    {
        [ProtoMember(1)] public string msguuid = "";
        [ProtoMember(2)] public string name = "";
        [ProtoMember(3)] public string content = "";
        [ProtoMember(4)] public MailAttach mailAttach = new MailAttach();
        [ProtoMember(5)] public DateTime dateTime;
        [ProtoMember(6)] public DateTime delTime;
    }

    /// <summary>An RGBA colour of a word in a notice.</summary>
    public class NoticeColor
    {
        public int r;
        public int g;
        public int b;
        public int a;

        public NoticeColor(int r, int g, int b, int a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
