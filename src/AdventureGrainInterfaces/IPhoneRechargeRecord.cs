/*
 * Declares an integer-keyed grain over phone recharge items in two lists, apply and confirm, each
 * item named by a string uuid. An item is added to the apply list, read and updated there, and
 * moved by uuid to the confirm list; each list is counted and paged on its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.cg;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The phone recharges: applied, then confirmed.</summary>
    public interface IPhoneRechargeRecord : IGrainWithIntegerKey
    {
        Task AddApplyRecord(stPhoneRechargeItem item);
        Task<bool> HasApplyRecord(string uuid);
        Task<stPhoneRechargeItem> GetRecord(string uuid);
        Task UpdateRecord(stPhoneRechargeItem item);
        Task MoveRecordToConfirmList(string uuid);
        Task<int> GetApplyRecordTotalCount();
        Task<List<stPhoneRechargeItem>> GetApplyRecords(PageRange pageRange);
        Task<int> GetConfirmRecordTotalCount();
        Task<List<stPhoneRechargeItem>> GetConfirmRecords(PageRange pageRange);
    }
}
