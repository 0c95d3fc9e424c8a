using ProtoBuf;
using Utility;
namespace MJQueShen
{
    public enum EStCardType
    {
        /// <summary>
        /// Null is 0, the default value of an unset card type.
        /// </summary>
        Null,           //无牌
        Straight,       //1、对牌：连续的2张牌点数和花色都一样且不是儿7的牌
        Pair,           //2、三张一样：三张点数和花色都一样的牌
        ThreeSame,      //3、对7：2张连续的七且花色不一样的牌 (对7的权重大于3条在牌型检查时可以按3条处理)   
        TwoCard,        //4、顺牌：3种花色不一样但是点数连续的牌
        OneCard,        //5、单牌：单张不符合条件的牌
    }
}
