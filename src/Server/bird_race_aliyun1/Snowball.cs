/*
 * Carries a snowball from a start point to a target for a travel time based on distance at 1000
 * units per second, then stops and asks the game to freeze a player. The game object removes
 * stopped snowballs.
 */
using SharpDX;
using Protocols.FlyBirdOnline;
using Utility;

namespace FlyBirdPk
{
    public class Snowball
    {
        Vector3 pos_dest = Vector3.Zero;
        public ESeatPosition Seat = ESeatPosition.ESP_NONE;
        public eSnowballState State = eSnowballState.none;
        Vector3 Position = Vector3.Zero;
        Vector3 startPos = Vector3.Zero;

        FlyBirdOnlineRoom m_room;
        FlyBirdOnlineRole m_role;
        GameFoolishBirdMulti m_game;

        public void Init(Vector3 start, Vector3 dest, ESeatPosition seat, FlyBirdOnlineRoom room, FlyBirdOnlineRole role, GameFoolishBirdMulti game)
        {
            Position = start;
            pos_dest = dest;
            Seat = seat;
            State = eSnowballState.move;
            m_room = room;
            m_role = role;
            m_game = game;
            startPos = start;
            // Example: a 500-unit distance gives 0.5 s of travel.
            runSecond = (dest - start).Length() / 1000f;
        }

        float runSecond = 0;
        public void Update()
        {
            if (State == eSnowballState.move)
            {
                // Position stays at the start during flight and jumps to the target only when the
                // timer runs out.
                runSecond -= Time.deltaTime;
                if (runSecond <= 0)
                {
                    Position = pos_dest;
                    State = eSnowballState.stop;

                    m_game.OnFrozenPlayer(this);
                }
            }
        }

        public void Destroy()
        {

        }
    }
}
