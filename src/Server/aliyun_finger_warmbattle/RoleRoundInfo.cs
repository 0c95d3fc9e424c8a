/*
 * Holds one role's hand for a round; Clear resets it to ST_NONE.
 */
using Protocols.FingerOnline;

namespace FingerPk
{
    public class RoleRoundInfo
    {
        public void Clear()
        {
            fingerType = EFingerType.ST_NONE;
        }

        public EFingerType fingerType = EFingerType.ST_NONE;
    }
}
