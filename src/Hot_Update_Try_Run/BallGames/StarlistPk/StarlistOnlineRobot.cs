/*
 * Drives a server-side robot in a star-game room. Messages queued by SendMsgToRobot are handled on
 * each Update. A match-success message schedules a load-finish report one second later. A
 * round-start message, two seconds later, fills the star list and enables timed removals. Each
 * removal reports a configured count and combo decision to the room, then waits a configured
 * interval. Init must run before Update, since every step reads the room and role, and any
 * exception makes the robot's role leave the room.
 */
using AdventureGrains;
using GameLib;
using ProtoBuf;
using Protocols;
using Protocols.ExtraModeOnline;
using Protocols.StarlistOnline;
using ServerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Orleans;
using StaticData;
using Utility;

namespace StarlistPk
{
	[ProtoContract]
	public class StarlistOnlineRobot
	{
		/// <summary>
		/// Messages waiting for the next Update, handled in the order they were added.
		/// </summary>
		List<ProtoMsg> lstMsg = new List<ProtoMsg>();

		// 星星列表
		List<StarBlockType> starLst = new List<StarBlockType>();

		StarlistOnlineRoom m_room = null;
		StarlistOnlineRole m_role = null;

		/// <summary>
		/// Time of the last removal; with intervalMilliseconds it sets when RemainSecond reaches
		/// zero. The initial MinValue and zero interval make the first removal due at once.
		/// </summary>
		DateTime lastTime = DateTime.MinValue;
		int intervalMilliseconds = 0;

		bool bStart = false;

		bool canLoadFinish = false;
		bool canRoundStart = false;
		/// <summary>
		/// One deadline is shared by the load-finish and round-start steps, so a later notification
		/// overwrites an earlier pending deadline.
		/// </summary>
		DateTime nextTime = DateTime.Now;

		public StarlistOnlineRobot()
		{

		}

		public void Init(StarlistOnlineRoom room, StarlistOnlineRole role)
		{
			m_room = room;
			m_role = role;
		}

		public void SendMsgToRobot(ProtoMsg msg)
		{
			lstMsg.Add(msg);
		}

		// 1秒一次
		public void Update()
		{
			try
			{
				InnerUpdate();
			}
			catch (Exception e)
			{
				Log.LogSys.Warn("[StarlistOnlineRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
				// On any failure the robot's role is removed from the room by its id.
				m_room.OnClientLeaveRoom(m_role.roleid);
			}
		}

		private void InnerUpdate()
		{
			// Iterates a snapshot, then Clear discards the handled messages.
			foreach (var msg in lstMsg.ToList())
			{
				HandleMessage(msg);
			}
			lstMsg.Clear();

			// Removal runs before the round check, so a round started in this Update makes its
			// first removal on the next call.
			HandleRemove();
			CheckLoadFinish();
			CheckRoundStart();
		}

		private void HandleMessage(ProtoMsg msg)
		{
			if ((int)msg.MsgId == (int)EOpCode.HandleStarlistOnlineMatchSuccessNtf)
				HandleStarlistOnlineMatchSuccessNtf(msg.protoBody as StarlistOnlineMatchSuccessNtf);
			if ((int)msg.MsgId == (int)EOpCode.HandleStarlistOnlineRoundStartNtf)
				HandleStarlistOnlineRoundStartNtf(msg.protoBody as StarlistOnlineRoundStartNtf);
		}

		private void HandleStarlistOnlineMatchSuccessNtf(StarlistOnlineMatchSuccessNtf nft)
		{
			nextTime = DateTime.Now.AddSeconds(1f);
			canLoadFinish = true;
		}

		private void CheckLoadFinish()
		{
			if (canLoadFinish == false)
				return;

			if (DateTime.Now < nextTime)
				return;
			canLoadFinish = false;

			m_room.OnClientLoadFinish(m_role.roleid);
		}

		private void HandleStarlistOnlineRoundStartNtf(StarlistOnlineRoundStartNtf nft)
		{
			nextTime = DateTime.Now.AddSeconds(2f);
			canRoundStart = true;
		}

		private void CheckRoundStart()
		{
			if (canRoundStart == false)
				return;

			if (DateTime.Now < nextTime)
				return;
			canRoundStart = false;
			bStart = true;

			// Appends 56 blue stars to the list passed with every removal.
			for (int i = 0; i < 56; i++)
			{
				starLst.Add(StarBlockType.BLUE);
			}
		}

		// 处理移除相关
		private void HandleRemove()
		{
			// Only roles flagged as robots make removals.
			if (m_role.bRobot == false)
				return;

			// 游戏还没开始
			if (bStart == false)
				return;

			// 还没到时间
			if (this.RemainSecond != 0)
				return;

			// 记录上次时间
			lastTime = DateTime.Now;

			// The interval, the count and the combo decision come from the static robot config
			// keyed by robotRaceRank. The combo decision also uses the role's current combo.
			intervalMilliseconds = GetIntervalMilliseconds();

			int CountScore = StaticData.StaticDataMgr.GetInstance().raceRobotStarlistConfig.GetCount((uint)m_role.robotRaceRank);
			bool bCombo = StaticData.StaticDataMgr.GetInstance().raceRobotStarlistConfig.GetCombo((uint)m_role.robotRaceRank, m_role.roundInfo.combo);

			m_room.OnClientRemove(m_role.roleid, starLst, CountScore, bCombo);
		}

		public int RemainSecond
		{
			get
			{
				// Milliseconds left until lastTime plus the interval, or zero once that time has
				// passed. For example, lastTime 10:00:00.000 with interval 1500 gives 500 at
				// 10:00:01.000.
				DateTime nextTime = lastTime.AddMilliseconds(intervalMilliseconds);
				if (DateTime.Now < nextTime)
					return (int)(nextTime - DateTime.Now).TotalMilliseconds;
				else
					return 0;
			}
		}

		public int GetIntervalMilliseconds()
		{
			return StaticData.StaticDataMgr.GetInstance().raceRobotStarlistConfig.GetIntervalMilliseconds((uint)m_role.robotRaceRank);
		}
	}
}
