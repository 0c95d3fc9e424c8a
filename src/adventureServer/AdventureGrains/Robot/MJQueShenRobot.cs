/*
 * Plays one robot seat in an MJQueShen room. The room side queues protocol messages through
 * SendMsgToRobot. Each Update drains that queue, and the handlers arm one of three pending actions
 * with a due time. Once DateTime.Now passes that time, the action calls back into MJQueShenRoom
 * the way a client would. Card choice and hand tracking are left to MJQueShenAI, which is
 * reinitialised at each round start. Init must run before any message is handled, because the
 * handlers use m_room and m_role.
 */
using Log;
using GameLib;
using Protocols.MJQueShen;
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;

namespace MJQueShen
{
	[ProtoContract]
	public class MJQueShenRobot
	{
		MJQueShenRoom m_room;
		MJQueShenRole m_role;

		//所有待处理的消息
		List<ProtoMsg> lstMsg = new List<ProtoMsg>();
		MJQueShenAI ai = new MJQueShenAI();


		/// <summary>
		/// Each flag arms one delayed action. All three share nextTime, so arming one also
		/// reschedules any other action still pending.
		/// </summary>
		bool canLoadFinish = false;
		bool canOutCard = false;
		bool canPengGangHu = false;
		Action pengGangHuCallback = null;
		
		//下一次动作是什么时候
		DateTime nextTime = DateTime.Now;

		public MJQueShenRobot()
		{
		}

		public void Init(MJQueShenRoom room, MJQueShenRole role)
		{
			m_room = room;
			m_role = role;
		}

		//发送消息去给机器人
		public void SendMsgToRobot(ProtoMsg msg)
		{
			// Messages are only queued here; they take effect on the next Update.
			lstMsg.Add(msg);
		}

		public void Update()
		{
			try
			{
				InnerUpdate();
			}
			catch (Exception e)
			{
				LogSys.Warn("[MJQueShenRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
				// Any exception from message handling or the timers makes the robot leave the room
				// under its own role id.
				m_room.OnClientLeaveRoom(m_role.roleid);
			}
		}

		void InnerUpdate()
		{
			// Queued messages are handled in arrival order before the three timers are checked.
			foreach (var msg in lstMsg.ToList())
			{
				HandleMessage(msg);
			}
			lstMsg.Clear();

			//计时器检测
			CheckLoadFinish();
			CheckOutCard();
			CheckPengGangHu();
		}

		/// <summary>
		/// Each id is tested independently, and protoBody is cast with as, so a body of another
		/// type reaches the handler as null.
		/// </summary>
		void HandleMessage(ProtoMsg msg)
		{
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenMatchSuccessNtf)
			{
				HandleMJQueShenMatchSuccessNtf(msg.protoBody as MJQueShenGoldMatchSuccessNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenRoundStartNtf)
			{
				HandleMJQueShenMJQueShenRoundStartNtf(msg.protoBody as MJQueShenRoundStartNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenGetNewCardNtf)
			{
				HandleMJQueShenGetNewCardNtf(msg.protoBody as MJQueShenGetNewCardNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenNeedHandCardNtf)
			{
				HandleMJQueShenNeedHandCardNtf(msg.protoBody as MJQueShenNeedHandCardNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenPengHuCardNtf)
			{
				HandleMJQueShenPengHuCardNtf(msg.protoBody as MJQueShenPengHuCardNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJRobotNotifyReadyInfoNtf)
			{
				HandleMJRobotNotifyReadyInfoNtf(msg.protoBody as MJRobotNotifyReadyInfoNtf);
			}


			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenHandOutCardNtf)
			{
				HandleMJQueShenHandOutCardNtf(msg.protoBody as MJQueShenHandOutCardNtf);
			}
			if ((int)msg.MsgId == (int)EMJQueShenMsgId.MJQueShenTimerOutCardNtf)
			{
				HandleMJQueShenTimerOutCardNtf(msg.protoBody as MJQueShenTimerOutCardNtf);
			}
		}

		void HandleMJQueShenMatchSuccessNtf(MJQueShenGoldMatchSuccessNtf nft)
		{
			// Load finish is reported about one second after the match success notification.
			nextTime = DateTime.Now.AddSeconds(1);
			canLoadFinish = true;
		}

		void CheckLoadFinish()
		{
			if (canLoadFinish == false)
				return;

			if (DateTime.Now < nextTime)
				return;

			m_room.OnClientLoadFinish(m_role.roleid);
			canLoadFinish = false;
		}

		void HandleMJQueShenMJQueShenRoundStartNtf(MJQueShenRoundStartNtf nft)
		{
			ai.Init(m_room, m_role);
		}

		/// <summary>
		/// 处理新抓牌协议
		/// </summary>
		/// <param name="ntf"></param>
		void HandleMJQueShenGetNewCardNtf(MJQueShenGetNewCardNtf ntf)
		{
			ai.DrawNewCardNtf(ntf.cardid, ntf.cardRoleId);
		}

		/// <summary>
		/// 处理先手出牌
		/// </summary>
		/// <param name="ntf"></param>
		void HandleMJQueShenNeedHandCardNtf(MJQueShenNeedHandCardNtf ntf)
		{
			// No discard is scheduled when the notice is for another role or the AI has already
			// declared BaoTing.
			if (ntf.cardRoleId != m_role.roleid)
			{
				return;
			}
			//如果机器人已经报听,直接的返回
			if (ai.bAlreadyBaoTing == true)
			{
				return;
			}

			//等待随机值
			int nRandomTime = Utility.RandomHelp.RandomInt(2, 4);
			nextTime = DateTime.Now.AddSeconds(nRandomTime);
			canOutCard = true;
		}

		void CheckOutCard()
		{
			if (canOutCard == false)
				return;

			if (DateTime.Now < nextTime)
				return;

			// The flag is cleared before acting, so an exception in the AI call does not retry the
			// discard on the next Update.
			canOutCard = false;
			//选牌
			uint card = ai.SelectBestCard();
			//向服务器出牌
			m_room.OnClientHandOutCard(m_role.roleid, card);
			//出牌成功，移除手牌
			ai.RemoveHandCard(card);
			//机器人首次出牌之后，不等于先手玩家
			ai.ResetFistOutCard();
		}

		void HandleMJQueShenPengHuCardNtf(MJQueShenPengHuCardNtf ntf)
		{
			if (ntf.roleId != m_role.roleid)
			{
				return;
			}
			int nRandomTime = Utility.RandomHelp.RandomInt(2, 4);
			// The lambda captures this notification, so the delayed action uses its readyInfo. A
			// later notification for this role replaces the callback before it fires.
			pengGangHuCallback = () =>
			{
				CallbackPengGangHu(ntf);
			};
			nextTime = DateTime.Now.AddSeconds(nRandomTime);
			canPengGangHu = true;
		}

		void CallbackPengGangHu(MJQueShenPengHuCardNtf ntf)
		{
			// Options are tried in the order hu, gang, peng or eat, then ready; only the first one
			// that is set is acted on.
			if (ntf.readyInfo.bHuPai)
			{
				ai.HandleHuCard(ntf.readyInfo);
			}
			else if (ntf.readyInfo.bGang)
			{
				ai.HandleGang(ntf.readyInfo);
			}
			else if (ntf.readyInfo.bPeng || ntf.readyInfo.bEat)
			{
				ai.HandlePengEat(ntf.readyInfo);
			}
			else if (ntf.readyInfo.bReadyCard)
			{
				ai.HandleReadyCard(ntf.readyInfo);
			}
		}

		void CheckPengGangHu()
		{
			if (canPengGangHu == false)
				return;

			if (DateTime.Now < nextTime)
				return;

			canPengGangHu = false;
			//回调
			pengGangHuCallback?.Invoke();
		}
		/// <summary>
		/// 处理广播告知其他玩家听牌信息
		/// </summary>
		/// <param name="ntf"></param>
		void HandleMJRobotNotifyReadyInfoNtf(MJRobotNotifyReadyInfoNtf ntf)
		{
			// Records another role's ready (hu) info in the AI.
			ai.SetOtherReadyInfo(ntf.roleid, ntf.lstHuInfo);
		}

		/// <summary>
		/// 自己及其玩家都出牌
		/// </summary>
		/// <param name="ntf"></param>
		void HandleMJQueShenHandOutCardNtf(MJQueShenHandOutCardNtf ntf)
		{
			//机器人首次出牌之后，不等于先手玩家
			ai.ResetFistOutCard();
		}

		/// <summary>
		/// 超时出牌
		/// </summary>
		/// <param name="ntf"></param>
		void HandleMJQueShenTimerOutCardNtf(MJQueShenTimerOutCardNtf ntf)
		{
			// The card named in the timeout notice is removed from the AI hand.
			ai.RemoveHandCard(ntf.cardid);
			//机器人首次出牌之后，不等于先手玩家
			ai.ResetFistOutCard();
		}
	}
}
