using System.Collections.Generic;
using System.Linq;
using Protocols.ThreeLandlord;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly LandlordAiValueConfig landlordAiValueConfig = new LandlordAiValueConfig(ReadTable<LandlordAiValueConfigItem>("landlordAiValueConfig"));
    }

    /// <summary>The worth the landlord robot gives a play: by its form and its top number.</summary>
    public class LandlordAiValueConfigItem
    {
        public ECardFormType f_form_type;
        public ECardNumberType f_max_card;
        public int f_value;
    }

    public class LandlordAiValueConfig : ConfigTable<(ECardFormType, ECardNumberType), LandlordAiValueConfigItem>
    {
        public LandlordAiValueConfig(IEnumerable<LandlordAiValueConfigItem> rows) : base(rows, row => (row.f_form_type, row.f_max_card)) { }

        /// <summary>The worth of the play; 0 for no form.</summary>
        public int GetValue(ECardFormType formType, ECardNumberType minCardType, ECardNumberType maxCardType)
        {
            var item = GetConfig((formType, maxCardType));
            return item == null ? 0 : item.f_value;
        }
    }
}
