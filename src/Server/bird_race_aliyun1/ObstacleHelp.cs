/*
 * Picks a random online obstacle from static config and returns its type and speed as an
 * ObstacleItem.
 */
using Log;
using StaticData;


namespace FlyBirdPk
{
    public class ObstacleItem
    {
        public uint type = 0;
        public uint speed = 0;
    }

    public class ObstacleHelp
    {
        static public ObstacleItem GetRandomObs()
        {
            uint id = StaticDataMgr.GetInstance().obsProductData.RandomObsIdOnline();
            t_obs_product config = StaticDataMgr.GetInstance().obsProductData.GetConfig(id);
            if (config == null)
            {
                // Null when the drawn id has no config row, so callers must check the result.
                return null;
            }
            ObstacleItem item = new ObstacleItem();
            item.type = config.f_type;
            item.speed = config.f_speed;
            return item;
        }
    }
}
