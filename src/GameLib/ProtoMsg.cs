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
        ID_S2C_MJXueLiu_Gold_Match_Success = 1900,
        ID_S2C_MJXueLiu_Round_Start = 1901,
        ID_S2C_MJXueLiu_Get_New_Card = 1902,
        ID_S2C_MJXueLiu_Need_Hand_Card = 1903,
        ID_S2C_MJXueLiu_Peng_Hu_Card = 1904,
        ID_S2C_MJXueLiu_Robot_Notify_Ready_Info = 1905,
        ID_S2C_MJXueLiu_Hand_Out_Card = 1906,
        ID_S2C_MJXueLiu_Timer_Out_Card = 1907,
        ID_S2C_MJXueLiu_Need_Exchange_Cards = 1908,
        ID_S2C_MJXueLiu_Exchange_Cards_Completed = 1909,
        ID_S2C_MJXueLiu_Need_Ding_Que = 1910,
        ID_S2C_MJXueLiu_Ding_Que_Completed = 1911,
        ID_S2C_MJXueLiu_Round_Settle = 1912,
        ID_S2C_MJXueLiu_Player_Score_Change = 1913,
        ID_S2C_MJXueLiu_Get_Ready_Info = 1914,
        ID_S2C_MJXueLiu_Over_Load = 1915,
        ID_S2C_MJXueLiu_Leave_Room = 1916,
        ID_S2C_MJXueLiu_Eat_Card = 1917,
        ID_S2C_MJXueLiu_Peng_Card = 1918,
        ID_S2C_MJXueLiu_Hu_Card = 1919,
        ID_S2C_MJXueLiu_Gang_Card = 1920,
        ID_S2C_MJXueLiu_Ready_Card = 1921,
        ID_S2C_MJXueLiu_Dismiss_Game = 1922,
        ID_S2C_MJXueLiu_Dismiss_Agree = 1923,
        ID_S2C_MJXueLiu_Special_Effects = 1924,
        ID_S2C_MJXueLiu_Role_Bankrupt = 1925,
        ID_S2C_MJXueLiu_Timer_Peng_Gang_Hu = 1926,

        // MJQueShen: 2000 to 2099
        ID_S2C_MJQueShen_Gold_Match_Success = 2000,
        ID_S2C_MJQueShen_Round_Start = 2001,
        ID_S2C_MJQueShen_Get_New_Card = 2002,
        ID_S2C_MJQueShen_Need_Hand_Card = 2003,
        ID_S2C_MJQueShen_Peng_Hu_Card = 2004,
        ID_S2C_MJQueShen_Hand_Out_Card = 2005,
        ID_S2C_MJQueShen_Timer_Out_Card = 2006,
        ID_S2C_MJQueShen_Round_Settle = 2007,
        ID_S2C_MJQueShen_Get_Ready_Info = 2008,
        ID_S2C_MJQueShen_Over_Load = 2009,
        ID_S2C_MJQueShen_Leave_Room = 2010,
        ID_S2C_MJQueShen_Eat_Card = 2011,
        ID_S2C_MJQueShen_Peng_Card = 2012,
        ID_S2C_MJQueShen_Hu_Card = 2013,
        ID_S2C_MJQueShen_Gang_Card = 2014,
        ID_S2C_MJQueShen_Ready_Card = 2015,
        ID_S2C_MJQueShen_Dismiss_Game = 2016,
        ID_S2C_MJQueShen_Dismiss_Agree = 2017,
        ID_S2C_MJQueShen_Special_Effects = 2018,
        ID_S2C_MJQueShen_Timer_Peng_Gang_Hu = 2019,
        ID_S2C_MJ_Robot_Notify_Ready_Info = 2020,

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
