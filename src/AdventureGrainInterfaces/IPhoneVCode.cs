/*
 * Declares an integer-keyed grain that makes random verify codes, saves a code per phone number
 * with a lifetime in minutes, and reads a code back by phone.
 */
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Phone verification codes with a lifetime.</summary>
    public interface IPhoneVCode : IGrainWithIntegerKey
    {
        Task SaveOrderToDb(string phone, string code, int minute);
        Task<string> RandomVerifyCode();
        Task<string> GetCodeAsync(string phone);
    }
}
