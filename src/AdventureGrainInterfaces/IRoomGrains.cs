/*
 * Declares the room grain contracts of the games, each keyed by a string. Each init call takes the
 * room uuid as a ulong with its players as stRoomRoleItem. Each room has online and offline calls
 * carrying a client IP and a leave call, and most also have a load-finish call, room and role info
 * reads, and SendRoomMsg and SendRoomMsgEx. Most OnClient calls carry one player action with the
 * acting player id first. The Role and Is reads answer about a room's or a player's state, and
 * they can be asked before such an action is forwarded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    // The rooms of the games, as far as the player events reach them: a player going offline or coming back online.
    public interface IFlyBirdPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task OnClientLoadFinish(ulong playerId);
        /// <summary>
        /// FirstInit takes a FlyBird RoomConfig with the players; RaceFirstInit takes a race uuid
        /// in its place and no config.
        /// </summary>
        Task FirstInit(ulong roomUuid, Protocols.FlyBirdOnline.RoomConfig config, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, ulong raceUuid);
        Task<bool> RoleCanChangeTable(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task<bool> IsPlayState();
        Task<Protocols.FlyBirdOnline.RoomInfo> GetRoomInfo();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task OnClientGetObstacle(ulong playerId);
        Task OnClientJumpStart(ulong playerId);
        /// <summary>
        /// Both hit calls carry the obstacle id and a currentStone value; the stone hit adds an
        /// EStoneType, and the fire hit adds a seat position.
        /// </summary>
        Task OnClientHitByStone(ulong playerId, uint obstacleId, Protocols.FlyBirdOnline.EStoneType stoneType, uint currentStone);
        Task OnClientHitByFire(ulong playerId, uint obstacleId, uint currentStone, Protocols.FlyBirdOnline.ESeatPosition seat);
        /// <summary>
        /// Takes a float x position, where the other client calls take ids and enums.
        /// </summary>
        Task OnClientStandStone(ulong playerId, uint obstacleId, Protocols.FlyBirdOnline.EStoneType stoneType, float positionX);
        Task OnClientNextStep(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
    }

    /// <summary>
    /// A Tetris room has one FirstInit with the players and no config; CanChangeTable,
    /// RoleIsPlaying and IsSettleState each take a player id.
    /// </summary>
    public interface ITetrisPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task<Protocols.TetrisOnline.RoomInfo> GetRoomInfo();
        Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync();
        Task<bool> IsInPlayState();
        Task<bool> CanChangeTable(ulong playerId);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> IsSettleState(ulong playerId);
        Task SendRoomMsg(ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, ProtoBody msg);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientNextStep(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        /// <summary>
        /// OnClientFirstBlock and OnClientPutBlock both carry a BlockGroupInfo, and the move,
        /// rotate and put calls name the block by blockid.
        /// </summary>
        Task OnClientFirstBlock(ulong playerId, Protocols.Tetris.BlockGroupInfo firstBlockGroup);
        Task OnClientMoveBlock(ulong playerId, uint blockid, Protocols.Tetris.EMoveDirection moveDirection);
        /// <summary>
        /// Rotation is an int direction here and in OnClientPutBlock, while a move uses the
        /// EMoveDirection enum.
        /// </summary>
        Task OnClientRotateBlock(ulong playerId, uint blockid, int rotateDirection);
        Task OnClientPutBlock(ulong playerId, uint blockid, int blockPostion, int rotateDirection, Protocols.Tetris.BlockGroupInfo productBlockGroup);
        /// <summary>The lines the player removed; gives the player's combo.</summary>
        Task<int> OnClientRemoveLine(ulong playerId, List<int> removeLine, bool bAllRemove);
        /// <summary>
        /// Garbage lines come as a list of int, as do the removed lines of OnClientRemoveLine.
        /// </summary>
        Task OnClientShowGarbageLine(ulong playerId, List<int> garbageLineLst);
        Task OnClientGameOver(ulong playerId);
    }

    /// <summary>
    /// In a Gobang room, OnClientRoleSetChess takes bWin and chessid, which have the bool and uint
    /// types that RoleSetChess returns second and third.
    /// </summary>
    public interface IGobangPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task<bool> IsRoomFull();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.GobangOnline.RoomInfo> GetRoomInfo();
        Task<bool> IsPlayState();
        Task<bool> RoleIsSetChessState(ulong playerId);
        /// <summary>Sets the player's stone: whether it was set, whether it makes five in a row, and its number in the game.</summary>
        Task<(bool, bool, uint)> RoleSetChess(ulong playerId, int x, int y);
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task<bool> CanChangeTable(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientRoleSetChess(ulong playerId, Protocols.Gobang.stChessPosition position, bool bWin, uint chessid);
        /// <summary>Takes back the last stone of the other player (and playerId's own when the other is on the move).</summary>
        Task<System.Collections.Generic.List<Protocols.Gobang.stChessPosition>> GetTargetRoleRegretChess(ulong playerId);
        /// <summary>
        /// posLst has the type that GetTargetRoleRegretChess returns, a list of stChessPosition.
        /// </summary>
        Task OnClientAgreeRegret(ulong playerId, bool bAgree, System.Collections.Generic.List<Protocols.Gobang.stChessPosition> posLst);
        Task OnClientAgreeDrawn(ulong playerId, bool bAgree);
        Task OnClientNextStep(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientAdmitDefeat(ulong playerId);
    }

    /// <summary>
    /// In a Landlord PK room, FirstInit takes a LandlordOnline RoomConfig after the players;
    /// RaceFirstInit takes a race type and race uuid instead.
    /// </summary>
    public interface ILandlordPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.LandlordOnline.RoomConfig config);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<bool> IsRoomFull();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.LandlordOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        /// <summary>
        /// The card ids come with a bHandOut flag; RoleHasHandCard and RoleCanHandCard take the
        /// same player id and card list and answer with a bool.
        /// </summary>
        Task OnClientHandOutCard(ulong playerId, System.Collections.Generic.List<uint> lstCards, bool bHandOut);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> RoleIsHandOutCardState(ulong playerId);
        Task<bool> RoleHasHandCard(ulong playerId, System.Collections.Generic.List<uint> lstCards);
        Task<bool> RoleCanHandCard(ulong playerId, System.Collections.Generic.List<uint> lstCards);
        Task<bool> IsNull();
        /// <summary>
        /// Takes no player id; the QueShen, XueLiu and ThreeLandlord rooms declare the same call.
        /// </summary>
        Task CloseRoomByGm();
    }

    /// <summary>
    /// Among these rooms, only the Chinese chess room has IsAISet and an OnClientSettle.
    /// </summary>
    public interface IChineseChessPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task<bool> IsRoomFull();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.ChineseChessOnline.RoomInfo> GetRoomInfo();
        Task<bool> IsPlayState();
        Task<bool> RoleIsSetChessState(ulong playerId);
        Task SendRoomMsg(Protocols.ProtoBody msg);
        /// <summary>
        /// HandleLeaveRoom takes a roleid beside OnClientLeaveRoom; the Link, Starlist, Finger and
        /// ThreeLandlord rooms declare both too.
        /// </summary>
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientAgreeDrawn(ulong playerId, bool bAgree);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientAdmitDefeat(ulong playerId);
        /// <summary>A move, as the client codes it (the room keeps and passes it on as it is).</summary>
        Task OnClientSetChess(ulong playerId, int mv);
        /// <summary>
        /// An agreement to regret here takes no position list, unlike the Gobang room's
        /// OnClientAgreeRegret.
        /// </summary>
        Task OnClientAgreeRegret(ulong playerId, bool bAgree);
        /// <summary>
        /// Its first parameter is winRoleId, not the acting player's id, followed by an
        /// ESettleType.
        /// </summary>
        Task OnClientSettle(ulong winRoleId, Protocols.ChineseChessOnline.ESettleType settleType);
        Task<bool> IsNull();
        Task<bool> IsAISet();
    }

    public interface ILinkPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        /// <summary>
        /// MatchFirstInit takes only the room uuid and players; neither init call of this room
        /// takes a config.
        /// </summary>
        Task MatchFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        /// <summary>A race round's room: its settlement goes to the race (EventRaceRoundSettle).</summary>
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.LinkOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        /// <summary>The role removes a pair: the indexes of its two board cells.</summary>
        Task OnClientRemove(ulong playerId, System.Collections.Generic.List<int> indexLst);
    }

    /// <summary>
    /// A Starlist room is set up like the Link room, through MatchFirstInit or RaceFirstInit.
    /// </summary>
    public interface IStarlistPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task MatchFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.StarlistOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        /// <summary>
        /// Takes the removed star block types, a count and a bCombo flag, and returns a named pair
        /// of score and combo.
        /// </summary>
        Task<(int score, int combo)> OnClientRemove(ulong playerId, System.Collections.Generic.List<Protocols.StarlistOnline.StarBlockType> starLst, int count, bool bCombo);
        /// <summary>
        /// Carries a star block type list like OnClientRemove but returns nothing.
        /// </summary>
        Task OnClientChange(ulong playerId, System.Collections.Generic.List<Protocols.StarlistOnline.StarBlockType> starLst);
    }

    /// <summary>
    /// A Finger room has the same init and leave calls as the Link and Starlist rooms; its one game
    /// action is OnClientHandOut with an EFingerType.
    /// </summary>
    public interface IFingerPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task MatchFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.FingerOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        Task OnClientHandOut(ulong playerId, Protocols.FingerOnline.EFingerType fingerType);
    }

    /// <summary>
    /// In a QueShen mahjong room, cards are named two ways. The hand-card and hand-out calls take a
    /// uint card id, while RoleCanPeng and the gang call take an EMJCardType. RoleGetPengCards
    /// takes a card type and returns a list of uint card ids.
    /// </summary>
    public interface IMJQueShenRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.MJQueShen.RoomConfig config);
        Task<bool> IsRoomFull();
        Task<Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.MJQueShen.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> RoleHasHandCard(ulong roleid, uint cardid);
        Task<bool> RoleIsHandingOutState(ulong roleid);
        Task<bool> RoleIsAlreadyBaoTing(ulong roleid);
        Task<bool> RoleIsPengGangHuEatReadyState(ulong roleid);
        Task<Protocols.MJQueShen.stRoleOperationItem> GetRoleReadyItem(ulong roleid);
        Task<bool> RoleCanPeng(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task<List<uint>> RoleGetPengCards(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientHandOutCard(ulong roleid, uint cardid);
        /// <summary>
        /// handRoleid is a second role id beside the acting roleid, and the card lists hold uint
        /// ids; the peng call below has the same shape.
        /// </summary>
        Task OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards);
        Task OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards);
        Task OnClientHuCard(ulong roleid);
        Task OnClientGangCard(ulong roleid, Protocols.MJQueShen.EGangCardType gangType, Protocols.Majiang.EMJCardType gangCardType);
        Task OnClientReadyCard(ulong roleid, uint cardid);
        Task OnClientPass(ulong roleid);
        Task OnClientDismiss(ulong roleid);
        Task OnClientDismissAgree(ulong roleid, bool bAgree);
        /// <summary>
        /// Takes an item id and a target role id; the XueLiu, ThreeLandlord and HundredCattle rooms
        /// declare the same signature.
        /// </summary>
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task<List<uint>> GetRoleNotSeeCardids(ulong roleid);
        Task<bool> bRoomCard();
        /// <summary>
        /// Takes no role id here, while the ThreeLandlord room's IsInCanDismissState takes a player
        /// id.
        /// </summary>
        Task<bool> IsInCanDismissState();
        /// <summary>
        /// Returns a map from EMJCardType to int, whereas the XueLiu room's GetMapReadyItem returns
        /// a list of ReadyItem.
        /// </summary>
        Task<Dictionary<Protocols.Majiang.EMJCardType, int>> GetMapReadyItem(ulong roleid);
        Task CloseRoomByGm();
    }

    /// <summary>
    /// An XueLiu mahjong room has the QueShen room's call names with its own config and enum types,
    /// GetMapReadyItem returning a different shape, plus card exchange, ding que, already-hu and
    /// collocation calls.
    /// </summary>
    public interface IMJXueLiuRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.MJXueLiu.RoomConfig config);
        Task<bool> IsRoomFull();
        Task<Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.MJXueLiu.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> RoleHasHandCard(ulong roleid, uint cardid);
        Task<bool> RoleIsHandingOutState(ulong roleid);
        Task<bool> RoleIsExchangeCardState(ulong roleid);
        Task<bool> RoleIsDingQueState(ulong roleid);
        Task<bool> RoleIsAlreadyBaoTing(ulong roleid);
        Task<bool> RoleIsAlreadyHu(ulong roleid);
        Task<bool> RoleIsPengGangHuEatReadyState(ulong roleid);
        Task<Protocols.MJXueLiu.stRoleOperationItem> GetRoleReadyItem(ulong roleid);
        Task<bool> RoleCanPeng(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task<List<uint>> RoleGetPengCards(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientHandOutCard(ulong roleid, uint cardid);
        Task OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards);
        Task OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards);
        Task OnClientHuCard(ulong roleid);
        Task OnClientGangCard(ulong roleid, Protocols.MJXueLiu.EGangCardType gangType, Protocols.Majiang.EMJCardType gangCardType);
        Task OnClientReadyCard(ulong roleid, uint cardid);
        Task OnClientPass(ulong roleid);
        Task OnClientDismiss(ulong roleid);
        Task OnClientDismissAgree(ulong roleid, bool bAgree);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task<List<uint>> GetRoleNotSeeCardids(ulong roleid);
        Task<bool> bRoomCard();
        Task<bool> IsInCanDismissState();
        Task<List<Protocols.Majiang.ReadyItem>> GetMapReadyItem(ulong roleid);
        Task CloseRoomByGm();
        Task OnClientExchangeCard(ulong roleid, List<uint> exchangeCards);
        /// <summary>
        /// queType is an EMahjongCard, a different enum from the EMJCardType of the peng and gang
        /// calls.
        /// </summary>
        Task OnClientDingQue(ulong roleid, Protocols.Majiang.EMahjongCard queType);
        /// <summary>
        /// Takes an account id, not a role id, with the collocation flag.
        /// </summary>
        Task ChangePlayerCollocationState(ulong accountId, bool isCollocation);
    }

    /// <summary>
    /// A ThreeLandlord room has a per-player check that takes the player id for each phase (call,
    /// rob, double, hand out, dismiss), beside the OnClient call that carries that phase's choice.
    /// </summary>
    public interface IThreeLandlordRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<GameLib.stRoomRoleItem> lstPlayerItems, Protocols.ThreeLandlord.RoomConfig config);
        /// <summary>
        /// Of these rooms, only this one exposes its RoomConfig through a getter.
        /// </summary>
        Task<Protocols.ThreeLandlord.RoomConfig> GetRoomConfig();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.ThreeLandlord.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        Task<bool> IsInCallLandlordState(ulong playerId);
        Task<bool> IsInRobLandlordState(ulong playerId);
        Task<bool> IsInDoubleState(ulong playerId);
        Task<bool> IsInHandOutState(ulong playerId);
        Task<bool> IsInCanDismissState(ulong playerId);
        /// <summary>
        /// Calling and robbing each take a yes or no flag and an EScoreType.
        /// </summary>
        Task OnClientCallLandlord(ulong playerId, bool bCall, Protocols.ThreeLandlord.EScoreType score);
        Task OnClientRobLandlord(ulong playerId, bool bRob, Protocols.ThreeLandlord.EScoreType score);
        Task OnClientDoubleScales(ulong playerId, bool bDouble);
        /// <summary>
        /// Takes the same player, flag and card list as OnClientHandOutCards and returns a bool.
        /// </summary>
        Task<bool> CheckCardsValid(ulong playerId, bool bHandOut, System.Collections.Generic.List<uint> lstCards);
        Task OnClientHandOutCards(ulong playerId, bool bHandOut, System.Collections.Generic.List<uint> lstCards);
        /// <summary>
        /// Returns an int, where the dismiss calls of the mahjong rooms return nothing.
        /// </summary>
        Task<int> OnClientDismissGame(ulong playerId);
        Task OnClientDismissAgree(ulong playerId, bool bAgree);
        Task OnClientChat(ulong playerId, uint chatId);
        Task OnClientEmoticon(ulong playerId, uint iconId);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task CloseRoomByGm();
    }

    /// <summary>
    /// A HundredCattle room holds roles on a seat and roles without one, and adds robots with a
    /// robot type; GetRoomInfo takes the viewing role's id.
    /// </summary>
    public interface IHundredCattleRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        /// <summary>
        /// Takes two lists of players without a seat and one list of seated players, where most
        /// rooms take a single list.
        /// </summary>
        Task FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> noSeatItems1, List<GameLib.stRoomRoleItem> noSeatItems2, List<GameLib.stRoomRoleItem> seatItems);
        Task<bool> IsRoomFull();
        Task<Protocols.HundredCattle.RoomInfo> GetRoomInfo(ulong selfRoleId);
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> IsWaitSelectState();
        Task<bool> HasSeat(Protocols.HundredCattle.ESeatPosition seat);
        /// <summary>
        /// Returns a ulong role id for a seat position; HasSeat takes the same ESeatPosition.
        /// </summary>
        Task<ulong> GetSeatHasRoleid(Protocols.HundredCattle.ESeatPosition seat);
        Task<bool> IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId);
        Task KickOneRoleFormSeats(ulong kickRoleid, ulong roleid);
        Task<List<ulong>> NoSeatRoleLst();
        Task<List<ulong>> HasSeatRoleLst();
        Task<List<Protocols.HundredCattle.stRoomRoleInfo>> GetRoomRoleInfoLst(List<ulong> roleIdLst);
        Task<List<ulong>> RobotLst();
        Task<bool> IsSettleState();
        Task<bool> IsRoleBottomChip(ulong playerId);
        Task<ulong> BankerId();
        Task OnClientSitDown(ulong playerId, Protocols.HundredCattle.ESeatPosition seat);
        Task OnClientLeaveRoom(ulong playerId);
        /// <summary>
        /// Takes the gold offered and whether the rob is automatic, and returns a named pair: the
        /// seat list as stRoomRoleInfo and an int result.
        /// </summary>
        Task<(List<Protocols.HundredCattle.stRoomRoleInfo> seatlst, int result)> OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob);
        Task OnClientConfirmChip(ulong playerId, double chip, Protocols.HundredCattle.EDiceResultType selectType);
        Task OnClientUnderBanker(ulong playerId);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task AddRole(GameLib.stRoomRoleItem item);
        /// <summary>
        /// robotType is an int here and in the RedpacketDemining room's AddRobot.
        /// </summary>
        Task AddRobot(GameLib.stRoomRoleItem item, int robotType);
        /// <summary>
        /// Takes the same EDiceResultType and chip value as OnClientConfirmChip and answers with a
        /// bool.
        /// </summary>
        Task<bool> BankGoldEnough(Protocols.HundredCattle.EDiceResultType selectType, double chip);
    }

    /// <summary>
    /// A RedpacketDemining room has no SendRoomMsg, role info or load-finish call, and its
    /// GetRoomInfo takes the viewing role's id.
    /// </summary>
    public interface IRedpacketDeminingRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        /// <summary>
        /// The robots come in two lists, few-money and much-money, with the match id last.
        /// </summary>
        Task FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> fewMoneyRobotLst, List<GameLib.stRoomRoleItem> muchMoneyRobotLst, uint matchId);
        Task<Protocols.RedpacketDemining.RoomInfo> GetRoomInfo(ulong selfRoleId);
        Task<bool> IsNull();
        Task AddRobot(GameLib.stRoomRoleItem roomRoleItem, int robotType);
        Task AddRole(GameLib.stRoomRoleItem item);
        Task<bool> IsSettleState();
        Task OnClientLeaveRoom(ulong playerId);
        Task<List<ulong>> RobotLst();
        Task<Protocols.RedpacketDemining.stDeminingRedpacketItem> GetCurrentRobRedpacket();
        Task OnClientRobRedpacket(ulong playerId);
        /// <summary>
        /// Takes the packet value as a double, an int sendCount and an int mineCode.
        /// </summary>
        Task OnClientSendRedpacket(ulong playerId, double redpacketValue, int sendCount, int mineCode);
        Task<List<Protocols.RedpacketDemining.stDeminingRedpacketItem>> GetPlayerSendRedpacketLst(ulong playerId);
        /// <summary>
        /// Red packets are cancelled by a list of string ids.
        /// </summary>
        Task OnClientCancelSendRedpacket(ulong playerId, List<string> cancelList);
        Task<List<Protocols.RedpacketDemining.AllRedpacketRobRecord>> GetRoomRoleRobInfo();
        Task<bool> PlayerIsRobedCurPacket(ulong robId);
    }
}
