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
        ID_S2C_Gobang_Online_Match_Success = 1101,
        ID_S2C_Gobang_Online_Round_Start = 1102,
        ID_S2C_Gobang_Online_Need_Set_Chess = 1103,
        ID_S2C_Gobang_Online_Regret = 1104,
        ID_S2C_Gobang_Online_Drawn = 1105,
        ID_S2C_Gobang_Online_Over_Load = 1106,
        ID_S2C_Gobang_Online_Set_Chess = 1107,
        ID_S2C_Gobang_Online_Agree_Regret = 1108,
        ID_S2C_Gobang_Online_Agree_Drawn = 1109,
        ID_S2C_Gobang_Online_Next_Step = 1110,
        ID_S2C_Gobang_Online_Leave_Room = 1111,
        ID_S2C_Gobang_Online_Admit_Defeat = 1112,
        ID_S2C_Gobang_Online_Round_Settle = 1113,

        // ChineseChessPk: 1200 to 1299

        // FlyBirdPk: 1300 to 1399

        // FingerPk: 1400 to 1499
        ID_S2C_Finger_Online_Match_Success = 1401,
        ID_S2C_Finger_Online_Round_Start = 1402,
        ID_S2C_Finger_Online_Need_Hand_Out = 1403,
        ID_S2C_Finger_Online_Show_Hand = 1404,
        ID_S2C_Finger_Online_Over_Load = 1405,
        ID_S2C_Finger_Online_Leave_Room = 1406,
        ID_S2C_Finger_Online_Round_Settle = 1407,

        // LinkPk: 1500 to 1599

        // StarlistPk: 1600 to 1699

        // TetrisPk: 1700 to 1799

        // ThreeLandlord: 1800 to 1899

        // MJXueLiu: 1900 to 1999

        // MJQueShen: 2000 to 2099

        // DiceKing: 2100 to 2199

        // DragonTigerFight: 2200 to 2299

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
