/*
 * Keeps a Redis set of role ids for each phone number. Binding adds a role id to the set,
 * unbinding removes it, and the count reads the set's length. All three operations build their key
 * from the phone number in the same way.
 */
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols.gm;
using AdventureService;
using System;
using System.Threading.Tasks;
using Redis;
namespace AdventureGrains
{
	public class BindPhoneGrain : Grain, IBindPhone
	{
		readonly IRedisServiceClient redisDb;
		public BindPhoneGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb)
		{
			this.redisDb = redisDb;
		}


		async Task<long> IBindPhone.GetBandCount(string phoneNum)
		{
			string key = dbKey(phoneNum);
			return await redisDb.SetLength(key);
		}
		Task IBindPhone.BandPhone(string phoneNum, ulong roleid)
		{
			string key = dbKey(phoneNum);
			redisDb.SetAdd(key, roleid);
			return Task.CompletedTask;
		}

		Task IBindPhone.RemoveBind(string phoneNum, ulong roleid)
		{
			string key = dbKey(phoneNum);
			redisDb.SetRemove(key, roleid);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Prefixes the phone number with RedisName.phone_item_, so binding, unbinding and counting
		/// all address the same set for a given number.
		/// </summary>
		static string dbKey(string phoneNum)
		{
			return RedisName.phone_item_ + phoneNum;
		}
	}


}
