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
        ID_S2C_ThreeLandlord_Gold_Match_Success = 1800,
        ID_S2C_ThreeLandlord_Dismiss_Game_Success = 1801,
        ID_S2C_ThreeLandlord_Round_Settle = 1802,
        ID_S2C_ThreeLandlord_Over_Load = 1803,
        ID_S2C_ThreeLandlord_Call_Landlord = 1804,
        ID_S2C_ThreeLandlord_Rob_Landlord = 1805,
        ID_S2C_ThreeLandlord_Rob_Landlord_Result = 1806,
        ID_S2C_ThreeLandlord_Double_Scales = 1807,
        ID_S2C_ThreeLandlord_Hand_Out_Card = 1808,
        ID_S2C_ThreeLandlord_Need_Show_New_Cards = 1809,
        ID_S2C_ThreeLandlord_Chat = 1810,
        ID_S2C_ThreeLandlord_Emoticon = 1811,
        ID_S2C_ThreeLandlord_Special_Effects = 1812,
        ID_S2C_ThreeLandlord_Dismiss_Game = 1813,
        ID_S2C_ThreeLandlord_Dismiss_Agree = 1814,
        ID_S2C_ThreeLandlord_Timer_Hand_Out = 1815,
        ID_S2C_ThreeLandlord_Timer_Call_Landlord = 1816,
        ID_S2C_ThreeLandlord_Timer_Rob_Landlord = 1817,
        ID_S2C_ThreeLandlord_Need_Call_Landlord = 1818,
        ID_S2C_ThreeLandlord_Need_Rob_Landlord = 1819,
        ID_S2C_ThreeLandlord_Show_Double_Scales = 1820,
        ID_S2C_ThreeLandlord_Total_Scales_Change = 1821,
        ID_S2C_ThreeLandlord_Need_Hand_Out_Card = 1822,
        ID_S2C_ThreeLandlord_Get_Remain_Card_Info = 1823,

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
