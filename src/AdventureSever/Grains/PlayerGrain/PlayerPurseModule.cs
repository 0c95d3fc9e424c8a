/*
 * Protobuf-serialized wallet fields held by PlayerAttribute: the spendable tusd balance, a wallet
 * address string and a separate display amount, recordTusd.
 */
using ProtoBuf;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerPurse
    {
        #region ProtoMember
        /// <summary>
        /// 金币数
        /// </summary>
        [ProtoMember(1)]
        public double tusd = 0;
        /// <summary>
        /// 以太坊钱包地址
        /// </summary>
        [ProtoMember(2)]
        public string ethereumAddr = "";

        /// <summary>
        /// 展示金币数
        /// </summary>
        [ProtoMember(3)]
        public double recordTusd = 0;

        #endregion
    }
}
