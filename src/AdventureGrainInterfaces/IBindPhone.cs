using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The players bound to a phone number.</summary>
    public interface IBindPhone : IGrainWithIntegerKey
    {
        Task<long> GetBandCount(string phoneNum);
        Task BandPhone(string phoneNum, ulong roleid);
        Task RemoveBind(string phoneNum, ulong roleid);
    }
}
