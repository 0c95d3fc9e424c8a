/*
 * stCardFormData describes one card form by its form type and its lowest and highest card number,
 * and its nValue looks that form up in the landlord AI value config held by the global
 * StaticDataMgr instance.
 */
using Protocols.ThreeLandlord;

namespace AIConfig
{
    /// <summary>
    /// 牌型价值数据
    /// </summary>
    public struct stCardFormData
    {
        public ECardFormType formType;
        public ECardNumberType maxCardType;
        public ECardNumberType minCardType;

        /// <summary>
        /// Arguments come in min-then-max order, which differs from the order the fields are
        /// declared in.
        /// </summary>
        public stCardFormData(ECardFormType formType, ECardNumberType minCardType, ECardNumberType maxCardType)
        {
            this.formType = formType;
            this.minCardType = minCardType;
            this.maxCardType = maxCardType;
        }

        public int nValue
        {
            // Nothing is cached, so each read repeats the lookup, and that lookup needs the static
            // data to be loaded.
            get
            {
                return StaticData.StaticDataMgr.GetInstance().landlordAiValueConfig.GetValue(formType,minCardType,maxCardType);
            }
        }
    }
}
