using GameLib;
using Protocols.ThreeLandlord;

namespace AIConfig
{
    /// <summary>
    /// 一手牌的价值
    /// </summary>
    public struct HandCardValue
    {
        /// <summary>
        /// 期望需要的轮数
        /// </summary>
        public int NeedRound;

        /// <summary>
        /// 总价值
        /// </summary>
        public int SumValue;

        /// <summary>
        /// 最终价值(总价值-所用所用的轮数*7)
        /// </summary>
        public int FinalValue
        {
            get
            {
                // Each round needed costs 7 points: SumValue 30 with NeedRound 2 gives 30 - 14 =
                // 16.
                return SumValue - NeedRound * 7;
            }
        }

        public stValueCardsItem[] stValueCardsItems;
    }
}
