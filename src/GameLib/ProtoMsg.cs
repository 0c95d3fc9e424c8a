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
        ID_S2C_TetrisOnline_Match_Success = 1700,
        ID_S2C_TetrisOnline_Round_Start = 1701,
        ID_S2C_TetrisOnline_Speed_Change = 1702,
        ID_S2C_TetrisOnline_Over_Load = 1703,
        ID_S2C_TetrisOnline_Next_Step = 1704,
        ID_S2C_TetrisOnline_Leave_Room = 1705,
        ID_S2C_TetrisOnline_Move_Block = 1706,
        ID_S2C_TetrisOnline_Rotate_Block = 1707,
        ID_S2C_TetrisOnline_Put_Block_Group_Rsp = 1708,
        ID_S2C_TetrisOnline_Put_Block_Group = 1709,
        ID_S2C_TetrisOnline_Remove_Line = 1710,
        ID_S2C_TetrisOnline_Game_Over = 1711,
        ID_S2C_TetrisOnline_Get_First_Block = 1712,
        ID_S2C_TetrisOnline_Get_Garbage_Line = 1713,
        ID_S2C_TetrisOnline_Round_Settle = 1714,

        // ThreeLandlord: 1800 to 1899

        // MJXueLiu: 1900 to 1999

        // MJQueShen: 2000 to 2099

        // DiceKing: 2100 to 2199

        // DragonTigerFight: 2200 to 2299
        ID_S2C_DragonTigerFight_Round_Start = 2200,
        ID_S2C_DragonTigerFight_Confirm_Banker = 2201,
        ID_S2C_DragonTigerFight_Confirm_Chip = 2202,
        ID_S2C_DragonTigerFight_Round_Settle = 2203,
        ID_S2C_DragonTigerFight_Special_Effects = 2204,
        ID_S2C_DragonTigerFight_Rob_Banker = 2205,
        ID_S2C_DragonTigerFight_Refresh_Seat = 2206,
        ID_S2C_DragonTigerFight_Kick_Seat = 2207,

        // HundredCattle: 2300 to 2399

        // RedpacketDemining: 2400 to 2499

        // Guild: 2500 to 2599

        // Race: 2600 to 2699
    }

    /// <summary>A message pushed to a player on the stream NtfMsg/PlayerMsg: its id and its body.</summary>
    [ProtoContract]
    public class ProtoMsg
    {
        private static readonly Dictionary<string, int> idsByBodyName = Enum.GetValues(typeof(ProtoMsgId)).Cast<ProtoMsgId>()
            .Where(id => id.ToString().StartsWith("ID_S2C_"))
            .ToDictionary(id => BodyName(id.ToString().Substring("ID_S2C_".Length).Replace("_", "")), id => (int)id);

        /// <summary>A member ending in _Rsp names an answer body (XxxRsp); the others a notification (XxxNtf).</summary>
        private static string BodyName(string name) => name.EndsWith("Rsp") ? name : name + "Ntf";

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
