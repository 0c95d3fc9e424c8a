/*
 * Keeps a rolling history of finished-match results for three game types and hands out one past
 * result at random on request. The state is loaded once from a single Redis key when the grain
 * activates. The add and random methods change it in memory, and SaveDb writes the whole state
 * back to that same key after every change. Each game has its own list. Adding trims the oldest
 * entry first, and drawing from an empty list first seeds it with fixed sample results, so a draw
 * never comes from an empty list.
 */
using System.Threading.Tasks;
using AdventureService;
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using AdventureGrainInterfaces;
using Protocols.gm;
using ProtoBuf;
using Utility;
using Redis;

namespace AdventureGrains
{
    public class GameDataCollectGrain : Grain, IGameDataCollectGrain
    {
        /// <summary>
        /// Redis client used both to load the state on activation and to write it back in SaveDb.
        /// </summary>
        private readonly IRedisServiceClient redisDb;
        /// <summary>
        /// In-memory state that every method here reads and changes; it reaches Redis only through
        /// SaveDb.
        /// </summary>
        private readonly GameDataCollectGrainState State;
        private ILogger logger;

        public GameDataCollectGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GameDataCollectGrain>();
            State = new GameDataCollectGrainState();
        }


        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            string dbkey = RedisName.game_data_collect;
            // If the key has no stored bytes, State stays the fresh empty instance created in the
            // constructor.
            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }

        }



        /// <summary>
        /// Serializes the entire state, all three lists together, into one binary blob and stores
        /// it under the shared key, replacing the previous value.
        /// </summary>
        private void SaveDb()
        {
            string dbkey = RedisName.game_data_collect;
            State.SerializeToBinary(out byte[] data);
            redisDb.SaveBinary(dbkey, data);
        }

        #region 三张游戏
        Task IGameDataCollectGrain.AddThreeLandlordData(int lordScore, int farmerScore1, int farmerScore2, int playSecond)
        {
            // Trims before adding, so a list of 101 drops its oldest entry to 100 and then grows
            // back to 101; from then on it stays at 101 entries.
            if (State.lstThreeLandlordItems.Count > 100)
            {
                State.lstThreeLandlordItems.RemoveAt(0);
            }
            stThreeLandlordDataItem item = new stThreeLandlordDataItem();
            item.lordScore = lordScore;
            item.farmerScore1 = farmerScore1;
            item.farmerScore2 = farmerScore2;
            item.playSecond = playSecond;
            State.lstThreeLandlordItems.Add(item);
            // Runs after every add, so each new record costs a write of the full state, not just
            // the new item.
            SaveDb();
            return Task.CompletedTask;
        }

        Task<(int lordScore, int farmerScore1, int farmerScore2, int playSecond)> IGameDataCollectGrain.RandomOneThreeLandlordData()
        {
            // Seeds two mirrored results whose scores each sum to zero (6, -3, -3 over 60 seconds
            // and -6, 3, 3 over 120 seconds) and saves them, so RandomOne below always has
            // something to pick.
            if (State.lstThreeLandlordItems.Count == 0)
            {
                stThreeLandlordDataItem item1 = new stThreeLandlordDataItem();
                item1.lordScore = 6;
                item1.farmerScore1 = -3;
                item1.farmerScore2 = -3;
                item1.playSecond = 60;
                State.lstThreeLandlordItems.Add(item1);

                stThreeLandlordDataItem item2 = new stThreeLandlordDataItem();
                item2.lordScore = -6;
                item2.farmerScore1 = 3;
                item2.farmerScore2 = 3;
                item2.playSecond = 120;
                State.lstThreeLandlordItems.Add(item2);

                SaveDb();
            }
            // Picks one stored record through the RandomOne extension and returns its four fields
            // as a named tuple.
            var item = State.lstThreeLandlordItems.RandomOne();
            return Task.FromResult((item.lordScore, item.farmerScore1, item.farmerScore2, item.playSecond));
        }
        #endregion

        #region 麻将缺一色
        Task IGameDataCollectGrain.AddMJQueShen(int winScore, int loseScore, int playSecond)
        {
            // Same trim rule as the three-player list, so this list also holds at most 101 records
            // after an add.
            if (State.lstMJQueShenItems.Count > 100)
            {
                State.lstMJQueShenItems.RemoveAt(0);
            }
            stMJQueShenDataItem item = new stMJQueShenDataItem();
            item.winScore = winScore;
            item.loseScore = loseScore;
            item.playSecond = playSecond;
            State.lstMJQueShenItems.Add(item);
            SaveDb();
            return Task.CompletedTask;
        }

        Task<(int winScore, int loseScore, int playSecond)> IGameDataCollectGrain.RandomOneMJQueShenData()
        {
            // When the list is empty, one seed record (20 win, -20 lose, 60 seconds) is added and
            // saved, so the first draws can only return it.
            if (State.lstMJQueShenItems.Count == 0)
            {
                stMJQueShenDataItem item1 = new stMJQueShenDataItem();
                item1.winScore = 20;
                item1.loseScore = -20;
                item1.playSecond = 60;
                State.lstMJQueShenItems.Add(item1);

                SaveDb();
            }
            var item = State.lstMJQueShenItems.RandomOne();
            return Task.FromResult((item.winScore, item.loseScore, item.playSecond));
        }

        #endregion

        #region 麻将血流
        Task IGameDataCollectGrain.AddMJXueLiu(int winScore, int loseScore, int playSecond)
        {
            if (State.lstMJXueLiuItems.Count > 100)
            {
                State.lstMJXueLiuItems.RemoveAt(0);
            }
            stMJXueLiuDataItem item = new stMJXueLiuDataItem();
            item.winScore = winScore;
            item.loseScore = loseScore;
            item.playSecond = playSecond;
            State.lstMJXueLiuItems.Add(item);
            SaveDb();
            return Task.CompletedTask;
        }

        Task<(int winScore, int loseScore, int playSecond)> IGameDataCollectGrain.RandomOneMJXueLiuData()
        {
            // Seeded the same way as the other mahjong list, with a single 20 / -20 / 60-second
            // record that is saved at once.
            if (State.lstMJXueLiuItems.Count == 0)
            {
                stMJXueLiuDataItem item1 = new stMJXueLiuDataItem();
                item1.winScore = 20;
                item1.loseScore = -20;
                item1.playSecond = 60;
                State.lstMJXueLiuItems.Add(item1);

                SaveDb();
            }
            var item = State.lstMJXueLiuItems.RandomOne();
            return Task.FromResult((item.winScore, item.loseScore, item.playSecond));
        }

        #endregion
    }
}
