/*
 * Protobuf state for the official guild grain: the guild id list as member 1 and the naming
 * counter as member 2, saved together.
 */
using System.Collections.Generic;
using ProtoBuf;
using Orleans;
using Orleans.Runtime;
using AdventureGrainInterfaces;
using Redis;
using Utility;
using Microsoft.Extensions.Logging;
using StaticData;
using AdventureService;

namespace AdventureGrains
{
    [ProtoContract]
    public class OfficialGuildGrainState
    {
        [ProtoMember(1)]
        public List<ulong> lstGuilds = new List<ulong>();

		//官方群编号
		[ProtoMember(2)]
		public int number = 0;
	}
}
