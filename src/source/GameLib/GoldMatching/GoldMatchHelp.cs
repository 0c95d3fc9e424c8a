/*
 * Prepares robots for gold matches by setting each robot's currency to a random amount inside a
 * range. RandomGoldMatchRobots asks the robot home grain (key 0) for a number of robot ids and
 * takes the range from the match config. Each robot's own attribute grain then adjusts its
 * balance. The public CorrectRobotCurrency does the same adjustment from this side, for a given id
 * list and range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Orleans;
using Protocols;
using StaticData;
using Utility;



namespace GameLib
{
    public class GoldMatchHelp
    {
        public static async Task<List<ulong>> RandomGoldMatchRobots(IGrainFactory grainFactory,  int count, t_match matchConfig)
        {
            var lstRobotIds = await grainFactory.GetGrain<IRobotHomeGrain>(0).RandomRobot(count);

            double minCurrency = matchConfig.f_enter_bottom;
            // When f_enter_top is 0, the upper bound falls back to ten times the bottom; for
            // example, bottom 50 with top 0 gives a range of 50 to 500.
            double maxCurrency = matchConfig.f_enter_top.IsEqual(0) ? matchConfig.f_enter_bottom * 10 : matchConfig.f_enter_top;

            // 获取目标机器人
            var lstRobots = lstRobotIds.Select(item => grainFactory.GetGrain<IPlayerAttributeGrain>(item.ToString()));

            // 调整机器人金币
            await lstRobots.WhenAll(async (robot) =>
            {
                // The increase and decrease change types record which direction the match
                // adjustment went.
                await robot.CorrectRobotCurrency(minCurrency, maxCurrency, ETusdChangeType.ETC_Match_Gold_Robot_Increase, ETusdChangeType.ETC_Match_Gold_Robot_Decrease);
            });

            // Returns the ids exactly as the robot home grain supplied them, after every robot's
            // correction has been awaited.
            return lstRobotIds;
        }

        public static async Task CorrectRobotCurrency(IGrainFactory grainFactory, List<ulong> lstRobotIds, double minCurrency, double maxCurrency, ETusdChangeType addChangeType, ETusdChangeType delChangeType)
        {
            // Passes each id to the per-robot overload through the WhenAll extension and awaits
            // the combined task.
            await lstRobotIds.WhenAll(async (robotId) =>
            {
                await CorrectRobotCurrency(grainFactory, robotId, minCurrency, maxCurrency, addChangeType, delChangeType);
            });
        }

        /// <summary>
        /// Reads the current balance, draws a random target in [min, max], and moves the balance by
        /// the difference.
        /// </summary>
        private static async Task CorrectRobotCurrency(IGrainFactory grainFactory, ulong robotId, double minCurrency, double maxCurrency, ETusdChangeType addChangeType, ETusdChangeType delChangeType)
        {
            var robotPlayer = grainFactory.GetGrain<IPlayerAttributeGrain>(robotId.ToString());
            var currentGold = await robotPlayer.GetTusd();
            var targetGold = RandomHelp.RandomDouble(minCurrency, maxCurrency);
            // Example: current 800 and target 300 removes 500 through CheckDelTusd; current 100
            // and target 300 adds 200 through AddTusd; an equal balance makes no call.
            if (currentGold > targetGold)
            {
                var delGold = currentGold - targetGold;
                await robotPlayer.CheckDelTusd(delGold, delChangeType);
            }
            else if (currentGold < targetGold)
            {
                var addGold = targetGold - currentGold;
                await robotPlayer.AddTusd(addGold, addChangeType);
            }
        }

    }
}
