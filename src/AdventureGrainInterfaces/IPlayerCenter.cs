/*
 * Names an account by its platform and account name through AccountKey, and declares the
 * integer-keyed player center. The center turns such a key into a player grain, with a second call
 * that can create the player from a nickname and password, and pages over the player ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans;
using Protocols;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>An account: the platform it comes from and its name there.</summary>
    public class AccountKey
    {
        public EPID platform;
        /// <summary>
        /// The constructor, the only one, always overwrites this initializer, so a null argument
        /// leaves the field null.
        /// </summary>
        public string account = "";

        public AccountKey(EPID platform, string account)
        {
            this.platform = platform;
            this.account = account;
        }

        /// <summary>
        /// Joins the platform's numeric value and the account with an underscore: a platform of
        /// value 2 and account "abc" give "2_abc", and a null account gives "2_". The class does
        /// not override Equals or GetHashCode, so two keys with the same values are not equal as
        /// objects; this string is what names them alike.
        /// </summary>
        public override string ToString() => (int)platform + "_" + account;
    }

    /// <summary>All players: accounts to player ids, and new players.</summary>
    public interface IPlayerCenter : IGrainWithIntegerKey
    {
        Task<List<ulong>> GetAllRoleIds();
        Task RecordInviteWeixinUnionid(string unionid, ulong inviteRoleId);
        Task<ulong> GetInviteWeixinUnionid(string unionid);
        Task<bool> HasPlayerId(ulong playerId);
        Task<List<ulong>> GetRangePlayers(PageRange pageRange);
        Task<int> GetPlayerCount();
        Task<IPlayerGrain> FindPlayer(AccountKey accKey);
        Task<IPlayerGrain> FindOrCreatePlayer(AccountKey accKey, string nickName, string password);
    }
}
