/*
 * Holds a role's per-round stone count, which Clear sets back to zero.
 */
namespace FlyBirdPk
{
    public class RoleRoundInfo
    {
        public void Clear()
        {
            currentStone = 0;
        }

        public uint currentStone = 0;
    }
}
