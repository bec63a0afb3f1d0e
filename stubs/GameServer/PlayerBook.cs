// Stand-in for the game server's database: every player in one JSON file.
using System.Collections.Generic;
using System.IO;
using MT.Common;
using MT.Protocol;
using Newtonsoft.Json;

namespace GameServer
{
    public class PlayerBook
    {
        public Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public long LastUserId;
        public long LastMailId;
        /// <summary>
        /// The last Main stage of the stage table; past it a player gets the repeat group.
        /// </summary>
        public int MainStageLimit = 300;
        public string RepeatStageGroup = "Repeat01";
        public bool Maintenance;
        /// <summary>
        /// The events the server runs, when set; null runs the weekly schedule of EventSchedule.
        /// </summary>
        public List<EventInfoRowV2> Events;
        /// <summary>
        /// Coin price of each kind a player can buy with coins.
        /// </summary>
        public Dictionary<PurchaseKind, int> Prices = new Dictionary<PurchaseKind, int>()
        {
            { PurchaseKind.HeartFull, 900 }, { PurchaseKind.BatteryFull, 900 },
            { PurchaseKind.BoosterRocketAndButterfly, 1300 }, { PurchaseKind.BoosterCube, 900 }, { PurchaseKind.BoosterBomb, 1900 },
            { PurchaseKind.Eraser, 1900 }, { PurchaseKind.Scissor, 3800 }, { PurchaseKind.Hammer, 3800 },
            { PurchaseKind.MoreTurnLv1, 900 }, { PurchaseKind.MoreTurnLv2, 1200 }, { PurchaseKind.MoreTurnLv3, 2000 },
            { PurchaseKind.MoreTurnLv4, 2800 }, { PurchaseKind.MoreTurnLv5, 3300 },
        };

        /// <summary>
        /// The coin shop's products (PayItemId table ids), in the order its first view lays them
        /// out (shopItemFirst): two packages, each a row of its own (the special offer on sale
        /// takes the second one's place), then a pair of coin rows (the piggy bank, once it may
        /// be bought, takes the second one's place).
        /// </summary>
        [JsonIgnore]
        public List<PayItemRow> PayItems = new List<PayItemRow>()
        {
            new PayItemRow { Id = "Package_1", ProductId = "com.example.mt.package1", Price = 2.99f, TotalCoin = 2500, RocketAndButterfly = 1, Bomb = 1, Cube = 1, ArgsForClient = "shopItemFirst=1,shopItem=3", Costumes = string.Empty },
            new PayItemRow { Id = "Package_2", ProductId = "com.example.mt.package2", Price = 9.99f, TotalCoin = 10000, RocketAndButterfly = 3, Bomb = 3, Cube = 3, Eraser = 1, ArgsForClient = "shopItemFirst=2,shopItem=4", Costumes = string.Empty },
            new PayItemRow { Id = "Coin_1", ProductId = "com.example.mt.coin1", Price = 0.99f, TotalCoin = 1000, ArgsForClient = "shopItemFirst=3,shopItem=1", Costumes = string.Empty },
            new PayItemRow { Id = "Coin_2", ProductId = "com.example.mt.coin2", Price = 4.99f, TotalCoin = 5500, ArgsForClient = "shopItemFirst=4,shopItem=2", Costumes = string.Empty },
        };

        [JsonIgnore]
        public string Path;

        public static PlayerBook Load(string path)
        {
            var book = File.Exists(path) ? JsonConvert.DeserializeObject<PlayerBook>(File.ReadAllText(path)) : new PlayerBook();
            book.Path = path;
            return book;
        }

        public void Save()
        {
            var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path + ".tmp", JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(Path + ".tmp", Path, true);
        }
    }
}
