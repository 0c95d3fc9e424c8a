/*
 * Holds one role's star-game round state (stars, score, combo) for protobuf; Clear resets the
 * stars and score but leaves combo as it is.
 */
using GameLib;
using ProtoBuf;
using Protocols;
using Protocols.StarlistOnline;
using System.Collections.Generic;

namespace StarlistPk
{
	[ProtoContract]
	public class RoleRoundInfo
	{
		public void Clear()
		{
			starLst.Clear();
			totalScore = 0;
		}

		// 星星列表
		[ProtoMember(1)]
		public List<StarBlockType> starLst = new List<StarBlockType>();

		// 积分
		[ProtoMember(2)]
		public int totalScore = 0;

		// 连击数
		[ProtoMember(3)]
		public int combo = 0;
	}
}
