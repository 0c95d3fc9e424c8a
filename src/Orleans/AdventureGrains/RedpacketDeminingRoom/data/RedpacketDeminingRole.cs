/*
 * Stores one participant of a red-packet demining room as a protobuf record and reads that
 * participant's live data from its player grains. GetRoomRoleInfo reads the currency live through
 * IPlayerAttributeGrain and does not use the stored playerCurrency field. The bRobot flag decides
 * whether messages reach a client and how leaving the room is handled.
 */
using System;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Protocols;
using Protocols.RedpacketDemining;

namespace RedpacketDemining
{
    /// <summary>
    /// The ProtoMember numbers are wire tags, so renumbering them changes how already-serialised
    /// data is read back.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class RedpacketDeminingRole
    {
        [ProtoBuf.ProtoMember(1)]
        public UInt64 roleid { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string nickName = "";
        [ProtoBuf.ProtoMember(3)]
        public string weixinHeadImgUrl = "";
        [ProtoBuf.ProtoMember(4)]
        public ERoleSex roleSex = ERoleSex.Man;
        [ProtoBuf.ProtoMember(5)]
        public double playerCurrency = 0;
        [ProtoBuf.ProtoMember(6)]
        public bool bRobot = false;
        [ProtoBuf.ProtoMember(7)]
        public int robotType = 0;
        [ProtoBuf.ProtoMember(8)]
        public int playerRobCount = 0;

        /// <summary>
        /// isBanker is true only when bankerId equals this role's id. The currency and sent-packet
        /// flag are fetched from player grains on every call.
        /// </summary>
        public async Task<stRoomRoleInfo> GetRoomRoleInfo(ulong bankerId, uint matchId)
        {
            stRoomRoleInfo info = new stRoomRoleInfo();
            info.roleid = roleid;
            info.nickName = nickName;
            info.weixinHeadImgUrl = weixinHeadImgUrl;
            info.currency = await GetPlayerCurrency();
            info.isSentPacket = await GetPlayerCanKeepSendRedpacket(matchId);
            info.isBanker = bankerId == roleid;
            return info;
        }

        async Task<bool> GetPlayerCanKeepSendRedpacket(uint matchId)
        {
            IPlayerRedpacketDeminingGrain playerRedpacketDemining = GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(roleid.ToString());
            PlayerOutRedpacketPreference preference = await playerRedpacketDemining.GetPlayerOutPreference(matchId);
            // Auto-sending counts as set up only when all four preference fields are nonzero. For
            // example, autoOutCount 3 with currencyCount 0 returns false.
            if (preference.autoOutCount == 0 || preference.currencyCount == 0 || preference.mineCode == 0 || preference.outRoleid == 0)
                return false;
            return true;
        }
        async Task<double> GetPlayerCurrency()
        {
            var playerAttribute = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            return await playerAttribute.GetTusd();
        }

        public void SendMsgToClient(ProtoBody proto)
        {
            // Robots have no client, so messages to them are dropped; for humans the send is not
            // awaited.
            if(bRobot==false)
            {
                var player = GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                player.SendMsgToPlayer(proto); 
            }
        }


        public void HandleLeaveRoom()
        {
            // Robots go back to the robot home grain with key 0, as a one-item list; humans are
            // put back into play state. Neither call is awaited.
            if(bRobot==true)
            {
                var  lstRobotPlayerId = new System.Collections.Generic.List<ulong>();
                lstRobotPlayerId.Add(roleid);
                var robotCenter = GrainHelp.GrainFactory.GetGrain<IRobotHomeGrain>(0);
                Task t2 = robotCenter.ReturnRobots(lstRobotPlayerId);
            }
            else
            {
                var player = GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                Task<stPlayerStatus> t1 = player.EnterPlayState();
            }
        }

        public async Task<int> GetPlayerGetMinePercent(uint matchId)
        {
            IPlayerRedpacketDeminingGrain playerRedpacketDemining = GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(roleid.ToString());
            PlayerBuffInfo buffInfo = await playerRedpacketDemining.GetPlayerBuffInfo(matchId);
            // The percentage comes from the player's buff info for this matchId.
            return buffInfo.getMinePercent;
        }
    }

}
