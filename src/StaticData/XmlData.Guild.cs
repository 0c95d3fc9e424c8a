namespace StaticData
{
    public partial class XmlData
    {
        public GuildConfig guildConfig = new GuildConfig();
    }

    public class GuildConfig
    {
        /// <summary>The chat line that greets a new member; {0} is the member's nick name.</summary>
        public string FirstEnterGuildWord = "";
        /// <summary>Active points a chat line earns, and the most chat earns in a day.</summary>
        public int ChatActive;
        public int ChatActiveLimit;
        public int SendRedPacketActive;
        public int SendRedPacketActiveLimit;
        public int ReceiveRedPacketActive;
        public int ReceiveRedPacketActiveLimit;
        /// <summary>The most shares a red packet has, and the gold of one share at the most and at the least.</summary>
        public int RedPacketMaxCount;
        public double RedPacketMaxGold;
        public double RedPacketMinGold;
    }
}
