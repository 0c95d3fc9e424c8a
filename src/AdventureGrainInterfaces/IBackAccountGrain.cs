using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The home of the back-office accounts.</summary>
    public interface IBackAccountHomeGrain : IGrainWithIntegerKey
    {
        Task<IBackAccountGrain> FindBackAccount(string account);
        Task AddBackAccount(string account);
    }

    /// <summary>One back-office account, keyed by its name.</summary>
    public interface IBackAccountGrain : IGrainWithStringKey
    {
        Task<bool> IsGm();
        Task FirstInit(string account, string password);
        Task<string> GetPassword();
        Task SetPassword(string password);
    }
}
