using System;
using System.Collections.Generic;
using System.Linq;
using Protocols;
using ProtoBuf;

namespace GameLib
{
    /// <summary>
    /// Server-to-client message ids. A member ID_S2C_Game_Event names the body type GameEventNtf.
    /// </summary>
    public enum ProtoMsgId
    {
        None = 0,
    }

    /// <summary>A message pushed to a player on the stream NtfMsg/PlayerMsg: its id and its body.</summary>
    [ProtoContract]
    public class ProtoMsg
    {
        private static readonly Dictionary<string, int> idsByBodyName = Enum.GetValues(typeof(ProtoMsgId)).Cast<ProtoMsgId>()
            .Where(id => id.ToString().StartsWith("ID_S2C_"))
            .ToDictionary(id => id.ToString().Substring("ID_S2C_".Length).Replace("_", "") + "Ntf", id => (int)id);

        [ProtoMember(1)] public int MsgId;
        [ProtoMember(2)] public ProtoBody protoBody;

        public static implicit operator ProtoMsg(ProtoBody body)
        {
            if (body == null) return null;
            idsByBodyName.TryGetValue(body.GetType().Name, out int id);
            return new ProtoMsg { MsgId = id, protoBody = body };
        }
    }
}
