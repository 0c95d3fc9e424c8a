using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;

namespace StaticData
{
    /// <summary>
    /// The config tables, read once from the JSON files (one table a file) and xmlData.xml
    /// in the folder StaticData/Data beside the program. Each game's tables stand in a file of its own.
    /// </summary>
    public partial class StaticDataMgr
    {
        private static readonly Lazy<StaticDataMgr> instance =
            new Lazy<StaticDataMgr>(() => new StaticDataMgr(DataFolder));

        private static string DataFolder => Path.Combine(AppContext.BaseDirectory, "StaticData", "Data");

        public static StaticDataMgr GetInstance() => instance.Value;

        public readonly VipConfig vipConfig;
        public readonly ItemConfig itemConfig;
        public readonly RechargeProportion rechargeProportion;
        public readonly InvitData invitData;
        public readonly NoticeData noticeData;
        public readonly RankAward rankAward;
        public readonly MsgConfig msgConfig;
        public readonly MatchConfig matchConfig;
        public readonly XmlData xmlData;

        private StaticDataMgr(string folder)
        {
            vipConfig = new VipConfig(ReadTable<Protocols.VipConfigItem>(folder, "vipConfig"));
            itemConfig = new ItemConfig(ReadTable<ItemConfigItem>(folder, "itemConfig"));
            rechargeProportion = new RechargeProportion(ReadTable<RechargeProportionItem>(folder, "rechargeProportion"));
            invitData = new InvitData(ReadTable<t_invite_count>(folder, "invitData"));
            noticeData = new NoticeData(ReadTable<NoticeItem>(folder, "noticeData"));
            rankAward = new RankAward(ReadTable<RankAwardItem>(folder, "rankAward"));
            msgConfig = new MsgConfig(ReadTable<MsgConfigItem>(folder, "msgConfig"));
            matchConfig = new MatchConfig(ReadTable<t_match>(folder, "matchConfig"));
            using (var stream = File.OpenRead(Path.Combine(folder, "xmlData.xml")))
            {
                xmlData = (XmlData)new XmlSerializer(typeof(XmlData)).Deserialize(stream);
            }
        }

        /// <summary>A game's table from its file name.json in the data folder.</summary>
        private static List<T> ReadTable<T>(string name) => ReadTable<T>(DataFolder, name);

        private static List<T> ReadTable<T>(string folder, string name)
        {
            var json = File.ReadAllText(Path.Combine(folder, name + ".json"));
            return JsonSerializer.Deserialize<List<T>>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    /// <summary>A table of rows by key; GetConfig gives null for a key it lacks.</summary>
    public class ConfigTable<TKey, TItem> where TItem : class
    {
        public readonly Dictionary<TKey, TItem> mapItems;

        public ConfigTable(IEnumerable<TItem> rows, Func<TItem, TKey> key)
        {
            mapItems = rows.ToDictionary(key);
        }

        public TItem GetConfig(TKey key) => mapItems.TryGetValue(key, out var item) ? item : null;
    }
}
