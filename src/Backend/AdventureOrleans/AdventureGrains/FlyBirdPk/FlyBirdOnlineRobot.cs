/*
 * Runs a server-side robot player for a FlyBird room. The room pushes messages in through
 * SendMsgToRobot, and the owner calls Update each tick. Each tick refreshes the shared Time delta,
 * handles the queued messages, advances the GameFoolishBirdMulti simulation and, once a game has
 * been entered, checks for a jump. Load-finish is reported about one second after a match-success
 * message, and the game is entered about three seconds after a round-start message. Both delays
 * share the single nextTime field, so a round start arriving first pushes the pending load-finish
 * back too. An exception in any tick makes the robot leave the room.
 */
using Protocols.FlyBirdOnline;
using System;
using System.Collections.Generic;
using ProtoBuf;
using Log;
using GameLib;
using SharpDX;
using System.Linq;

namespace FlyBirdPk
{
    [ProtoContract]
    public class FlyBirdOnlineRobot
    {
        FlyBirdOnlineRoom m_room;
        FlyBirdOnlineRole m_role;

        GameFoolishBirdMulti game = new GameFoolishBirdMulti();

        /// <summary>
        /// Messages wait here until the next Update; they are not handled at the moment
        /// SendMsgToRobot is called.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();

        Action roundStartCallback;

        bool bInGaming = false;
        bool canLoadFinish = false;
        bool canStartGame = false;

        DateTime nextTime = DateTime.Now;
        /// <summary>
        /// Set at construction, so the first tick's delta also includes the time between
        /// construction and that first Update.
        /// </summary>
        DateTime lastTime = DateTime.Now;

        public FlyBirdOnlineRobot()
        {
        }

        public void Init(FlyBirdOnlineRoom room, FlyBirdOnlineRole role)
        {
            m_room = room;
            m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg)
        {
            lstMsg.Add(msg);
        }
        
        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch (Exception ex)
            {
                LogSys.Warn("[FlyBirdOnlineRobot][Update],异常错误,机器人离开房间,e.Message=" + ex.Message + ",e.StackTrace=" + ex.StackTrace);
                // The robot is removed through the room's normal client-leave path, using its role
                // id.
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        void InnerUpdate()
        {
            // Time is static, so this value is what FireBall.Update reads for movement. Example:
            // ticks 50 ms apart give 0.05, and a fireball at speed 400 moves 20 units.
            Time.SetDeltaTime((float)(DateTime.Now - lastTime).TotalSeconds);
            lastTime = DateTime.Now;

            // Takes a snapshot and clears the queue, so any message added while handlers run waits
            // for the next tick instead of altering the list being looped over.
            var lstTemp = lstMsg.ToList();
            lstMsg.Clear();
            foreach (var msg in lstTemp)
            {
                HandleMessage(msg);
            }

            game.Update();
            // 检测是否按下跳按键
            if (bInGaming)
            {
                game.CheckPressJump();
            }

            CheckLoadFinish();
            CheckGameStart();
        }

        /// <summary>
        /// Messages with any other id are silently dropped. The `as` casts give null if a body does
        /// not match its id.
        /// </summary>
        void HandleMessage(ProtoMsg msg)
        {
            if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_MatchSuccessNtf)
            {
                HandleFlyBirdOnlineMatchSuccessNtf(msg.protoBody as FlyBirdOnlineMatchSuccessNtf);
            }
            else if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_RoundStartNtf)
            {
                HandleFlyBirdOnlineRoundStartNtf(msg.protoBody as FlyBirdOnlineRoundStartNtf);
            }
            else if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_GetStoneNtf)
            {
                HandleFlyBirdOnlineGetStoneNtf(msg.protoBody as FlyBirdOnlineGetStoneNtf);
            }
            else if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_GetFireNtf)
            {
                HandleFlyBirdOnlineGetFireNtf(msg.protoBody as FlyBirdOnlineGetFireNtf);
            }
            else if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_HitByFireNtf)
            {
                HandleFlyBirdOnlinebHitByFireNtf(msg.protoBody as FlyBirdOnlinebHitByFireNtf);
            }
            else if (msg.MsgId == Protocols.EMsgId.FlyBirdOnline_OnStoneNtf)
            {
                HandleFlyBirdOnlineOnStoneNtf(msg.protoBody as FlyBirdOnlineOnStoneNtf);
            }
        }
        
        void HandleFlyBirdOnlineMatchSuccessNtf(FlyBirdOnlineMatchSuccessNtf nft)
        {
            // Starts the one-second wait that CheckLoadFinish polls for.
            nextTime = DateTime.Now.AddSeconds(1);
            canLoadFinish = true;
        }

        void CheckLoadFinish()
        {
            if (!canLoadFinish)
                return;

            if (DateTime.Now < nextTime)
                return;
            m_room.OnClientLoadFinish(m_role.roleid);

            // The flag is cleared so load-finish is reported once per match-success message.
            canLoadFinish = false;
        }

        void HandleFlyBirdOnlineRoundStartNtf(FlyBirdOnlineRoundStartNtf ntf)
        {
            // Only the latest round-start message is kept, because each one replaces the stored
            // callback.
            roundStartCallback = () => CallackRoundStart(ntf);
            canStartGame = true;
            nextTime = DateTime.Now.AddSeconds(3);
        }

        void CheckGameStart()
        {
            if (!canStartGame)
                return;

            if (DateTime.Now < nextTime)
                return;

            // CallackRoundStart clears canStartGame, so the round start runs once.
            roundStartCallback?.Invoke();
        }

        void CallackRoundStart(FlyBirdOnlineRoundStartNtf ntf)
        {
            canStartGame = false;
            // Obstacles are requested before the seat lookup, so the request still goes out when
            // this role is missing from mapRoles. In that case the game is not entered.
            m_room.OnClientGetObstacle(m_role.roleid);
            // 开始游戏
            if (!ntf.roomInfo.mapRoles.ContainsKey(m_role.roleid))
                return;

            ESeatPosition seat = ntf.roomInfo.mapRoles[m_role.roleid].direction;
            // The opponent is whichever role the room reports as this role's target.
            game.EnterGame(seat, m_room, m_role, m_room.GetTargetRoleId(m_role.roleid));
            bInGaming = true;
        }

        void HandleFlyBirdOnlineGetStoneNtf(FlyBirdOnlineGetStoneNtf ntf)
        {
            game.NtfCreateStoneStep(ntf.roleid, ntf.obstacleId, ntf.stoneType, (float)ntf.speed);
        }

        void HandleFlyBirdOnlineGetFireNtf(FlyBirdOnlineGetFireNtf ntf)
        {
            game.NtfCreateFire(ntf.roleid, ntf.obstacleId, (float)ntf.speed);
        }

        void HandleFlyBirdOnlinebHitByFireNtf(FlyBirdOnlinebHitByFireNtf ntf)
        {
            game.NtfFireHit(ntf.obstacleId, ntf.roleid, ntf.currentStone, ntf.seat);
        }

        void HandleFlyBirdOnlineOnStoneNtf(FlyBirdOnlineOnStoneNtf ntf)
        {
            game.NtfStandOnStep(ntf.roleid, ntf.obstacleId, ntf.positionX, ntf.currentStone, ntf.stoneType);
        }
    }
}
