/*
 * Declares an integer-keyed grain that records a nickname per player id and returns a list of
 * player ids for a nickname, so several players can come back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The players' nicknames, searchable.</summary>
    public interface INickNameRecord : IGrainWithIntegerKey
    {
        Task RecordNickName(ulong playerId, string nickName);
        Task<List<ulong>> GetPlayersByNickName(string nickName);
    }
}
