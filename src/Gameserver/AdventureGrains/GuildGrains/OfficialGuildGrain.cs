/*
 * Keeps the ids of official guilds and a counter used to number their names, all under one Redis
 * key whatever the grain's own key is. As an incoming call filter, the grain runs each call and
 * then SaveDb. SaveDb skips the write when the MD5 of the serialised state matches the last one
 * loaded or saved, so calls that change nothing do not write.
 */
using Orleans;
using Orleans.Runtime;
using Orleans.Concurrency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using System.Linq.Expressions;
using System.Net.Http;
using Orleans.Providers;
using Redis;
using Utility;
using Log;
using AdventureService;
using Microsoft.Extensions.Logging;
using StaticData;

namespace AdventureGrains
{
	public class OfficialGuildGrain : Orleans.Grain, IOfficialGuildGrain, IIncomingGrainCallFilter
	{
		readonly IRedisServiceClient redisDb;

		public OfficialGuildGrainState State;
		ILogger logger;
		public string lastMd5 = "";

		public OfficialGuildGrain(IGrainActivationContext grainActivationContext,
			IRedisServiceClient redisServiceClient,
			ILoggerFactory loggerFactory)
		{
			redisDb = redisServiceClient;
			logger = loggerFactory.CreateLogger<OfficialGuildGrain>();
			State = new OfficialGuildGrainState();
		}

		public override async Task OnActivateAsync()
		{
			await base.OnActivateAsync();
			string guild = GrainReference.GetPrimaryKeyString();
			string key = RedisName.official_guilds;

			var data = await redisDb.Loadbinary(key);
			if (data == null)
			{
				//没有数据。
				return;
			}
			State.SerializeFromBinary(data);
			// Seeding lastMd5 from the loaded bytes makes an unchanged state skip its first save.
			// With no stored data it stays empty, and the first call writes.
			lastMd5 = data.ToMD5String();
		}

		void SaveDb()
		{
			string key = RedisName.official_guilds;

			byte[] data;
			State.SerializeToBinary(out data);

			string newMd5 = data.ToMD5String();
			// Equal hashes mean the serialised state has not changed since the last load or save.
			if (newMd5 == lastMd5)
			{
				return;
			}
			lastMd5 = newMd5;

			redisDb.SaveBinary(key, data);
		}

		public async Task Invoke(IIncomingGrainCallContext context)
		{
			await context.Invoke();
			// Runs after every call, reads included. If context.Invoke throws, the save is
			// skipped.
			SaveDb();
		}

		Task IOfficialGuildGrain.AddGuild(ulong guildUuid)
		{
			State.lstGuilds.Add(guildUuid);
			return Task.CompletedTask;
		}

		Task<List<ulong>> IOfficialGuildGrain.GetGuildUuids()
		{
			return Task.FromResult(State.lstGuilds);
		}

		Task<string> IOfficialGuildGrain.GenerateOfficialGuildName()
		{
			// The counter is bumped before the name is built, and the filter then saves it, so
			// each call gets a new number. It is padded to three digits: 7 gives 007 and 42 gives
			// 042, while 1000 stays 1000.
			State.number++;

			string number = State.number.ToString();
			if (number.Length == 1)
			{
				number = "00" + number;
			}
			else if (number.Length == 2)
			{
				number = "0" + number;
			}

			string name = "玩客大陆官方群" + number;
			return Task.FromResult(name);
		}

		Task<bool> IOfficialGuildGrain.IsInOfficialGuild(ulong guildUuid)
		{
			if (State.lstGuilds.Contains(guildUuid))
			{
				return Task.FromResult(true);
			}

			return Task.FromResult(false);
		}
	}
}
