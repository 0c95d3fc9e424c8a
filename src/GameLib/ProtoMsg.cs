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

        // LandlordPk: 1000 to 1099

        // GobangPk: 1100 to 1199

        // ChineseChessPk: 1200 to 1299

        // FlyBirdPk: 1300 to 1399

        // FingerPk: 1400 to 1499

        // LinkPk: 1500 to 1599

        // StarlistPk: 1600 to 1699

        // TetrisPk: 1700 to 1799

        // ThreeLandlord: 1800 to 1899

        // MJXueLiu: 1900 to 1999

        // MJQueShen: 2000 to 2099

        // DiceKing: 2100 to 2199
        ID_S2C_Room_Role_Online_Offline = 2100,
        ID_S2C_DiceKing_Round_Start = 2101,
        ID_S2C_DiceKing_Confirm_Banker = 2102,
        ID_S2C_DiceKing_Rob_Banker = 2103,
        ID_S2C_DiceKing_Confirm_Chip = 2104,
        ID_S2C_DiceKing_Special_Effects = 2105,
        ID_S2C_DiceKing_Refresh_Seat = 2106,
        ID_S2C_DiceKing_Kick_Seat = 2107,
        ID_S2C_DiceKing_Round_Settle = 2108,

        // DragonTigerFight: 2200 to 2299

        // HundredCattle: 2300 to 2399
        ID_S2C_HundredCattle_RoundStart = 2301,
        ID_S2C_HundredCattle_Confirm_Banker = 2302,
        ID_S2C_HundredCattle_Rob_Banker = 2303,
        ID_S2C_HundredCattle_Confirm_Chip = 2304,
        ID_S2C_HundredCattle_Special_Effects = 2305,
        ID_S2C_HundredCattle_Refresh_Seat = 2306,
        ID_S2C_HundredCattle_Kick_Seat = 2307,
        ID_S2C_HundredCattle_RoundSettle = 2308,

        // RedpacketDemining: 2400 to 2499
        ID_S2C_RedpacketDemining_Start_Rob_Redpacket = 2401,
        ID_S2C_RedpacketDemining_Rob_Redpacket = 2402,
        ID_S2C_RedpacketDemining_Rob_Redpacket_Settle = 2403,
        ID_S2C_RedpacketDemining_Redpacket_Update = 2404,
        ID_S2C_RedpacketDemining_CaiShen_Jiang_Lin = 2405,

        // Guild: 2500 to 2599

        // Race: 2600 to 2699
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
