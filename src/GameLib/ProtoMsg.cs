/*
 * Numbers the messages the server sends and wraps a body together with its number. ProtoMsgId
 * holds the numbers in blocks of a hundred per game. The first time ProtoMsg is used, it builds a
 * map from body class name to number by rewriting each ID_S2C_ member name. The implicit
 * conversion from ProtoBody then looks up the body's runtime class name in that map. A new message
 * therefore needs only an enum member whose rewritten name equals its body class name; the numeric
 * value plays no part in the lookup.
 */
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
        /// <summary>
        /// The map skips this member because it lacks the ID_S2C_ prefix. It is also the MsgId a
        /// body gets when its class name matches no member.
        /// </summary>
        None = 0,

        // LandlordPk: 1000 to 1099
        ID_S2C_Landlord_Match_Success = 1000,
        /// <summary>
        /// Rewritten as LandlordNeedHandOutCard with Ntf added, so the body class must be named
        /// LandlordNeedHandOutCardNtf exactly; the match is case-sensitive.
        /// </summary>
        ID_S2C_Landlord_Need_Hand_Out_Card = 1001,
        ID_S2C_Landlord_Gold_Match_Success = 1002,
        ID_S2C_Landlord_Over_Load = 1003,
        ID_S2C_Landlord_Leave_Room = 1004,
        ID_S2C_Landlord_Round_Start = 1005,
        ID_S2C_Landlord_Hand_Out_Card = 1006,
        ID_S2C_Landlord_Timer_Hand_Out_Card = 1007,
        ID_S2C_Landlord_Total_Scales_Change = 1008,
        ID_S2C_Landlord_Round_Settle = 1009,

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
        ID_S2C_Chinese_Chess_Online_Match_Success = 1200,
        ID_S2C_Chinese_Chess_Online_Round_Start = 1201,
        ID_S2C_Chinese_Chess_Online_Over_Load = 1202,
        ID_S2C_Chinese_Chess_Online_Need_Set_Chess = 1203,
        ID_S2C_Chinese_Chess_Online_Set_Chess = 1204,
        ID_S2C_Chinese_Chess_Online_AI_Move_Method = 1205,
        ID_S2C_Chinese_Chess_Online_Regret = 1206,
        ID_S2C_Chinese_Chess_Online_Agree_Regret = 1207,
        ID_S2C_Chinese_Chess_Online_Drawn = 1208,
        ID_S2C_Chinese_Chess_Online_Agree_Drawn = 1209,
        ID_S2C_Chinese_Chess_Online_Admit_Defeat = 1210,
        ID_S2C_Chinese_Chess_Online_Leave_Room = 1211,
        ID_S2C_Chinese_Chess_Online_Round_Settle = 1212,

        // FlyBirdPk: 1300 to 1399
        ID_S2C_FlyBirdOnline_Match_Success = 1300,
        ID_S2C_FlyBirdOnline_Round_Start = 1301,
        ID_S2C_FlyBirdOnline_Over_Load = 1302,
        ID_S2C_FlyBirdOnline_Jump = 1303,
        ID_S2C_FlyBirdOnline_Get_Stone = 1304,
        ID_S2C_FlyBirdOnline_Get_Fire = 1305,
        ID_S2C_FlyBirdOnline_On_Stone = 1306,
        /// <summary>
        /// Underscores are dropped but case is kept, so this maps to FlyBirdOnlinebHitByStoneNtf
        /// with its lowercase b.
        /// </summary>
        ID_S2C_FlyBirdOnline_bHitByStone = 1307,
        ID_S2C_FlyBirdOnline_bHitByFire = 1308,
        ID_S2C_FlyBirdOnline_Next_Step = 1309,
        ID_S2C_FlyBirdOnline_Leave_Room = 1310,
        ID_S2C_FlyBirdOnline_Round_Settle = 1311,

        // FingerPk: 1400 to 1499
        ID_S2C_Finger_Online_Match_Success = 1401,
        ID_S2C_Finger_Online_Round_Start = 1402,
        ID_S2C_Finger_Online_Need_Hand_Out = 1403,
        ID_S2C_Finger_Online_Show_Hand = 1404,
        ID_S2C_Finger_Online_Over_Load = 1405,
        ID_S2C_Finger_Online_Leave_Room = 1406,
        ID_S2C_Finger_Online_Round_Settle = 1407,

        // LinkPk: 1500 to 1599
        ID_S2C_Link_Online_Match_Success = 1500,
        ID_S2C_Link_Online_Round_Start = 1501,
        ID_S2C_Link_Online_Over_Load = 1502,
        ID_S2C_Link_Online_Remove = 1503,
        ID_S2C_Link_Online_Leave_Room = 1504,
        ID_S2C_Link_Online_Round_Settle = 1505,

        // StarlistPk: 1600 to 1699
        ID_S2C_StarlistOnline_Match_Success = 1600,
        ID_S2C_StarlistOnline_Round_Start = 1601,
        ID_S2C_StarlistOnline_Over_Load = 1602,
        ID_S2C_StarlistOnline_Remove = 1603,
        ID_S2C_StarlistOnline_Leave_Room = 1604,
        ID_S2C_StarlistOnline_Round_Settle = 1605,

        // TetrisPk: 1700 to 1799
        ID_S2C_TetrisOnline_Match_Success = 1700,
        ID_S2C_TetrisOnline_Round_Start = 1701,
        ID_S2C_TetrisOnline_Speed_Change = 1702,
        ID_S2C_TetrisOnline_Over_Load = 1703,
        ID_S2C_TetrisOnline_Next_Step = 1704,
        ID_S2C_TetrisOnline_Leave_Room = 1705,
        ID_S2C_TetrisOnline_Move_Block = 1706,
        ID_S2C_TetrisOnline_Rotate_Block = 1707,
        /// <summary>
        /// Ends in Rsp, so no Ntf is added and the body class is TetrisOnlinePutBlockGroupRsp.
        /// </summary>
        ID_S2C_TetrisOnline_Put_Block_Group_Rsp = 1708,
        /// <summary>
        /// Maps to TetrisOnlinePutBlockGroupNtf, so it and the Rsp member above stay separate keys.
        /// </summary>
        ID_S2C_TetrisOnline_Put_Block_Group = 1709,
        ID_S2C_TetrisOnline_Remove_Line = 1710,
        ID_S2C_TetrisOnline_Game_Over = 1711,
        ID_S2C_TetrisOnline_Get_First_Block = 1712,
        ID_S2C_TetrisOnline_Get_Garbage_Line = 1713,
        ID_S2C_TetrisOnline_Round_Settle = 1714,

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
        ID_S2C_MJXueLiu_Gold_Match_Success = 1900,
        ID_S2C_MJXueLiu_Round_Start = 1901,
        ID_S2C_MJXueLiu_Get_New_Card = 1902,
        ID_S2C_MJXueLiu_Need_Hand_Card = 1903,
        ID_S2C_MJXueLiu_Peng_Hu_Card = 1904,
        /// <summary>
        /// Becomes MJXueLiuRobotNotifyReadyInfoNtf, a different class from the one named by
        /// ID_S2C_MJ_Robot_Notify_Ready_Info.
        /// </summary>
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
        /// <summary>
        /// Listed with MJQueShen but named without that game, it maps to MJRobotNotifyReadyInfoNtf.
        /// </summary>
        ID_S2C_MJ_Robot_Notify_Ready_Info = 2020,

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
        ID_S2C_DragonTigerFight_Round_Start = 2200,
        ID_S2C_DragonTigerFight_Confirm_Banker = 2201,
        ID_S2C_DragonTigerFight_Confirm_Chip = 2202,
        ID_S2C_DragonTigerFight_Round_Settle = 2203,
        ID_S2C_DragonTigerFight_Special_Effects = 2204,
        ID_S2C_DragonTigerFight_Rob_Banker = 2205,
        ID_S2C_DragonTigerFight_Refresh_Seat = 2206,
        ID_S2C_DragonTigerFight_Kick_Seat = 2207,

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
        /// <summary>
        /// Built by the static initializer from every member with the ID_S2C_ prefix, keyed by body
        /// class name. ToDictionary throws on a repeated key. Because this runs during type
        /// initialization, every later use of ProtoMsg would then fail with
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, int> idsByBodyName = Enum.GetValues(typeof(ProtoMsgId)).Cast<ProtoMsgId>()
            .Where(id => id.ToString().StartsWith("ID_S2C_"))
            .ToDictionary(id => BodyName(id.ToString().Substring("ID_S2C_".Length).Replace("_", "")), id => (int)id);

        /// <summary>A member ending in _Rsp names an answer body (XxxRsp); the others a notification (XxxNtf).</summary>
        private static string BodyName(string name) => name.EndsWith("Rsp") ? name : name + "Ntf";

        /// <summary>
        /// The ProtoMsgId number that tells the receiver which body type follows; 0 when the
        /// conversion found no matching member.
        /// </summary>
        [ProtoMember(1)] public int MsgId;
        [ProtoMember(2)] public ProtoBody protoBody;

        /// <summary>
        /// Lets a ProtoBody be passed or returned wherever a ProtoMsg is expected, and fills in
        /// MsgId along the way.
        /// </summary>
        public static implicit operator ProtoMsg(ProtoBody body)
        {
            // A null body gives a null message rather than a message without a body.
            if (body == null) return null;
            // Looks up the runtime class name without its namespace. On a miss, TryGetValue leaves
            // id at 0, so the message goes out as None instead of throwing.
            idsByBodyName.TryGetValue(body.GetType().Name, out int id);
            return new ProtoMsg { MsgId = id, protoBody = body };
        }
    }
}
