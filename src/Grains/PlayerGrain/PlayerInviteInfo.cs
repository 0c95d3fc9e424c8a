/*
 * Keeps one player's invite data: who invited the player, one award record per invited role, the
 * gold already claimed, and extra counters and flags. Both the claimable gold and the invited-role
 * list are derived from the award records.
 */
using AdventureGrainInterfaces.PlayerGrain;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerInviteInfo
    {
        private PlayerGrainState self;

        [ProtoMember(1)]
        private ulong inviteSelfRoleId = 0;
        [ProtoMember(2)]
        private List<AwardInfo> awardLst = new List<AwardInfo>();//奖励列表
        [ProtoMember(3)]
        private double receivedGold = 0;//已领奖励

        [ProtoMember(4)]
        public uint additionLevel = 0;
        [ProtoMember(5)]
        public double additionAward = 0;

        [ProtoMember(6)]
        private double directGold = 0f;
        [ProtoMember(7)]
        private bool bWinFirst;

        public PlayerInviteInfo(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// Unclaimed gold is total award gold minus gold received. For example, awards of 10, 5 and
        /// 5 with 12 received give 8.
        /// </summary>
        public double GetAwardGold()
        {
            return awardLst.Sum(a => a.gold) - receivedGold;
        }

        /// <summary>
        /// Builds a new list of role ids in record order on each call; its Count serves as the
        /// invite count elsewhere.
        /// </summary>
        public List<ulong> GetInviteRoles()
        {
            return awardLst.Select(a=>a.roleid).ToList();
        }

        public AwardInfo GetAwardInfoById(ulong roleid)
        {
            return awardLst.FindFirst(awardInfo => awardInfo.roleid == roleid);
        }

        /// <summary>
        /// Updates the gold and the two first-game flags of the record with the same role id. It
        /// never adds a record; AddAwardInfo does that.
        /// </summary>
        public void SetAwardInfo(AwardInfo awardInfo)
        {
            AwardInfo awardInfoSelf = awardLst.FindFirst(x => x.roleid == awardInfo.roleid);
            if (awardInfoSelf != null)
            {
                awardInfoSelf.gold = awardInfo.gold;
                awardInfoSelf.bPlayFirst = awardInfo.bPlayFirst;
                awardInfoSelf.bWinFirst = awardInfo.bWinFirst;
            }
        }

        public ulong GetInviteSelfRoleId()
        {
            return this.inviteSelfRoleId;
        }

        public void SetInviteSelfRoleId(ulong inviteSelfRoleId)
        {
            this.inviteSelfRoleId = inviteSelfRoleId;
        }

        /// <summary>
        /// Has no duplicate check, so adding the same role twice counts it twice in GetInviteRoles.
        /// </summary>
        public void AddAwardInfo(AwardInfo awardInfo)
        {
            awardLst.Add(awardInfo);
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter the stored state.
        /// </summary>
        public List<AwardInfo> GetAwardLst()
        {
            return this.awardLst;
        }

        public void AddDirectGold(double gold)
        {
            this.directGold += gold;
        }

        public bool GetbWinFirst()
        {
            return this.bWinFirst;
        }

        public void SetbWinFirst(bool bWinFirst)
        {
            this.bWinFirst = bWinFirst;
        }
    }
}
