using System;
using GameLib;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    /// <summary>Grain access for code that is not a grain (rooms, robots); the start sets GrainFactory.</summary>
    public static class GrainHelp
    {
        public static IGrainFactory GrainFactory { get; set; }

        /// <summary>
        /// A new personal mail message of the kind msgType from the msgConfig table, its text filled with args ({0}, {1}, ...);
        /// with bAttach it carries the table's attached items. Null when the table has no such message.
        /// </summary>
        public static MsgItem GetNewMsg(EMsgType msgType, bool bAttach, params string[] args)
        {
            var config = StaticData.StaticDataMgr.GetInstance().msgConfig.GetConfig((uint)msgType);
            if (config == null)
            {
                return null;
            }
            var msg = new MsgItem();
            msg.msguuid = Guid.NewGuid().ToString();
            msg.name = config.f_name;
            msg.content = string.Format(config.f_content, args);
            msg.dateTime = DateTime.Now;
            msg.delTime = msg.dateTime.AddDays(config.f_days);
            if (bAttach && config.f_attach_item != 0)
            {
                msg.mailAttach.lstAttachItems.Add(new stItemInfo { itemId = config.f_attach_item, count = config.f_attach_num });
            }
            return msg;
        }
    }
}
