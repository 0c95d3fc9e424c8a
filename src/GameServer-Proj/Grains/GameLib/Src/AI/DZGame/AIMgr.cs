/*
 * Declares the seat positions around the landlord and the role state ids, where two support states
 * take negative values.
 */
using GameLib;
using Utility;
using Protocols;

namespace AIConfig
{
    public enum ERolePostion
    {
        LandlordUp,
        Landlord,
        LandlordDown,
    }

    //角色状态ID
    public enum ERoleStateID
    {
        Lord,
        LordUpFly,
        LordDownFly,
        LordUpSupport = -2,
        LordDownSupport = -1,
    }
}
