/*
 * Splits an amount paid by a role among the players above it in its invite chain, and sends
 * whatever is not handed out to data center grain 0. The player grain supplies the upline ids in
 * order. For each upline, its agent grain supplies the level, percentages and agency state, and
 * its attribute grain receives the credit. Levels up to THREE earn fixed shares by position, the
 * first FOUR-level upline tops up to its team percentage, and a FIVE-level upline does the same
 * and ends the walk. Every share counts toward the allotted total, but it is only credited when
 * the upline's agency state is ACTIVATION.
 */
using Orleans;
using Orleans.Runtime;
using Redis;
using System;
using System.Threading.Tasks;
using Log;
using Orleans.Providers;
using Orleans.Concurrency;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Microsoft.Extensions.Logging;
using ServerLib;
using Utility;
using Protocols;
using Protocols.gm;
using GameLib;
using StaticData;
using AdventureService;
using ProtoBuf;

namespace AdventureGrains
{
	/// <summary>
	/// The method keeps all per-call values in locals, so interleaved calls on this stateless
	/// worker share no rebate state.
	/// </summary>
	[Orleans.Concurrency.StatelessWorker]
	[Orleans.Concurrency.Reentrant]
	public class HelpGrain : Grain, IHelpGrain
	{
		ILogger logger;
		public HelpGrain(IGrainActivationContext grainActivationContext,
			ILoggerFactory loggerFactory)
		{
			logger = loggerFactory.CreateLogger<HelpGrain>();
		}

		async Task IHelpGrain.OnRoleCurrencyThreeRebate(ulong roleid, double money, ETusdChangeType rebateType)
		{
			// A zero amount returns before any grain call, so nobody is credited and the data
			// center is not told.
			if (money.IsEqual(0))
			{
				return;
			}

			var self = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
			var upPlayerIds = await self.GetInviteUpPlayers();

			double totalGold = 0;
			bool bLevel1 = false;
			for (int i = 0; i < upPlayerIds.Count; ++i)
			{
				ulong playerId = upPlayerIds[i];
				var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
				var playerAgent = GrainFactory.GetGrain<IPlayerAgentGrain>(playerId.ToString());
				EAgentLevel agentLevel = await playerAgent.GetAgentLevel();
				// For levels up to THREE only the index counts: 0 is the direct upline, 1 the next
				// and 2 the third; at index 3 or beyond they get nothing but the walk goes on.
				if (agentLevel <= EAgentLevel.THREE)
				{
					//返利
					if (i == 0)
					{
						//直接上级
						double directlyRebateMoney = money * (await playerAgent.GetDirectlyPercent());
						// The share is added to totalGold before the activation check, so an
						// inactive upline's share is neither credited nor included in what goes to
						// the data center.
						totalGold += directlyRebateMoney;

						if (await playerAgent.GetAgencyState() == EAgencyState.ACTIVATION)
						{
							await playerAttribute.AddTusd(directlyRebateMoney, rebateType);
						}
					}
					else if (i == 1)
					{
						//间接上级
						double intervalRebateMoney = money * (await playerAgent.GetIntervalPercent());

						totalGold += intervalRebateMoney;

						if (await playerAgent.GetAgencyState() == EAgencyState.ACTIVATION)
						{
							await playerAttribute.AddTusd(intervalRebateMoney, rebateType);
						}
					}
					else if (i == 2)
					{
						//3级代理
						double threeRebateMoney = money * (await playerAgent.GetThreePercent());

						totalGold += threeRebateMoney;

						if (await playerAgent.GetAgencyState() == EAgencyState.ACTIVATION)
						{
							await playerAttribute.AddTusd(threeRebateMoney, rebateType);
						}
					}
				}
				else if (agentLevel == EAgentLevel.FOUR)
				{
					//4级代理
					if (!bLevel1)
					{
						// The flag means only the first FOUR-level upline is paid; later
						// FOUR-level uplines are passed over without stopping the walk.
						bLevel1 = true;
						// The team percentage is cumulative, so shares already allotted below are
						// subtracted: money 100, team percent 0.1 and 6 already allotted gives 10
						// - 6 = 4, after which totalGold equals 10. If earlier shares exceed the
						// team amount, the value goes below zero and is used as computed.
						double rebateMoney = money * (await playerAgent.GetTeamPercent());
						rebateMoney -= totalGold;

						if (await playerAgent.GetAgencyState() == EAgencyState.ACTIVATION)
						{
							await playerAttribute.AddTusd(rebateMoney, rebateType);
						}
						totalGold += rebateMoney;
					}
				}
				else if (agentLevel == EAgentLevel.FIVE)
				{
					// Same top-up as the FOUR case, e.g. money 100, team percent 0.2 and 10
					// allotted gives 10. The break then leaves every upline above unpaid.
					double rebateMoney = money * (await playerAgent.GetTeamPercent());
					rebateMoney -= totalGold;

					if (await playerAgent.GetAgencyState() == EAgencyState.ACTIVATION)
					{
						await playerAttribute.AddTusd(rebateMoney, rebateType);
					}
					totalGold += rebateMoney;
					break;
				}
			}

			// The remainder is money minus every share counted. With no uplines, the whole amount
			// goes to the data center.
			await GrainFactory.GetGrain<IDataCenter>(0).ChangeAllotCurrency(money - totalGold);
		}
	}
}
