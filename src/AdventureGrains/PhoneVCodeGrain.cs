/*
 * Issues random four-digit verification codes and keeps one code per phone number in memory with
 * an expiry time. SaveOrderToDb stores a code, and GetCodeAsync returns it until it expires.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;

namespace AdventureGrains
{
    public class PhoneVCodeGrain : Grain, IPhoneVCode
    {
        private readonly ILogger logger;

        private static readonly RandomNumberGenerator codeRng = RandomNumberGenerator.Create();
        
        List<stPhoneItem> lstPhoneItems = new List<stPhoneItem>();
        public PhoneVCodeGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<PhoneVCodeGrain>();
        }

        Task IPhoneVCode.SaveOrderToDb(string phone, string code, int minute)
        {
            // Saving replaces any earlier code for the same phone, so only the newest code is
            // valid.
            lstPhoneItems.RemoveAll(t=>t.phone == phone);

            var item = new stPhoneItem();
            item.phone = phone;
            item.code = code;
            item.expireTime = DateTime.Now.AddMinutes(minute);
            lstPhoneItems.Add(item);
            return Task.CompletedTask;
        }
        
        Task<string> IPhoneVCode.RandomVerifyCode()
        {
            string strVerifyCode = "";
            byte[] buffer = new byte[1];
            for (int i = 0; i < 4; i++)
            {                
                do
                {
                    codeRng.GetBytes(buffer);
                } while (buffer[0] >= 250);
                strVerifyCode += (buffer[0] % 10).ToString();
            }

            return Task.FromResult(strVerifyCode);
        }

        Task<string> IPhoneVCode.GetCodeAsync(string phone)
        {
            // Expired entries are purged before lookup. Because the test is <=, a code saved with
            // minute 5 is gone at exactly five minutes. An empty string means no valid code.
            lstPhoneItems.RemoveAll(item=>item.expireTime <= DateTime.Now);

            var item = lstPhoneItems.Find(item1 => item1.phone == phone);
            if (item == null)
            {
                return Task.FromResult("");
            }


            return Task.FromResult( item.code);
        }

        class stPhoneItem
        {
            public string phone = "";
            public string code = "";
            public DateTime expireTime = DateTime.MinValue;
        }
    }
}
