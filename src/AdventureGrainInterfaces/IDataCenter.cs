/*
 * Orleans grain contract, keyed by an integer, that gathers server statistics. Callers report role
 * ids, gold changes, game starts, shop spending and GM log items as they happen. Reports read them
 * back by day, by week or as totals.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;
using Protocols.gm;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The statistics of the server: registrations, activity, gold, games, GM logs.</summary>
    public interface IDataCenter : IGrainWithIntegerKey
    {
        Task AddDayRegRoleId(ulong roleid);
        Task AddDayActiveRoleId(ulong roleid);
        Task AddWeekRegRoleId(ulong roleid);
        Task AddWeekActiveRoleId(ulong roleid);
        Task AddTotalActiveRoleId(ulong roleid);
        Task AddTotalRegRoleId(ulong roleid);
        Task<int> GetTotalRegRolesCount();
        Task AddGmResDate(Date date);
        Task<HashSet<Date>> GetGmResDates();
        Task AddGamePlayRoles(EGameType gameType, ulong roleid);
        Task AddShopBuyCurrency(double cost);
        /// <summary>
        /// One call returns three parts as a tuple: one day's data, the history data and a list of
        /// per-game management data.
        /// </summary>
        Task<Tuple<stOneDayData, stHistoryData, List<stGameManageData>>> GetStatisticsData();
        Task<List<stOneDayData>> GetEveryDayDatas(Date startDate, Date endDate);
        Task<List<stOneWeekData>> GetEveryWeekDatas(Week startWeek, Week endWeek);
        Task<List<PersistenceInfo>> GetEveryPersistenceData(Date startDate, Date endDate);
        Task OnRoleOnline();
        /// <summary>
        /// Gold changes carry both the amount changed and the role's gold after it; only the add
        /// side has the bInvite flag.
        /// </summary>
        Task OnRoleAddGold(ulong roleid, bool bInvite, double changeGold, double currentGold);
        Task OnRoleDelGold(ulong roleid, double changeGold, double currentGold);
        Task OnSystemBackWaterGold(EBackWaterType type, double gold);
        Task OnGameStartSuccess(EGameType gameType);
        Task AddGmResLogItem(stGmHandleLog item);
        Task<List<stGmHandleLog>> GetGmHandleLogAsync(Date date);
        Task ChangeAllotCurrency(double gold);
        Task RecordOutputCurrency(double output);
        Task RecordWithdrawCurrency(double withdraw);
        Task RecordOutputRedpacketRMB(long output);
        Task RecordWithdrawRedpacketRMB(long withdraw);
    }
}
