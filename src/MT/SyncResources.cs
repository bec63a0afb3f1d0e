/*
 * Holds the player's server-owned state between syncs and exposes the client-side counts the game
 * reads. Apply takes a SyncReqV3: it writes the server totals and stage into Inventory.Server,
 * replaces the purchase info and event list, and copies server to client only when
 * Model.SyncStorage has no queued requests, so local changes still waiting to be sent are kept.
 * The static count properties read through Inventory, which falls back to a detached
 * InventoryModule when none is registered, so reading them never meets a null module.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// The player's server-owned resources as the game shows them: the counts of
    /// InventoryModule.Client, which take the server's totals whenever no report waits to be sent.
    /// </summary>
    public static class SyncResources
    {
        /// <summary>
        /// Fallback returned by Inventory when GameSystem has no InventoryModule registered; its
        /// counts are those of a freshly constructed module.
        /// </summary>
        static readonly InventoryModule detached = new InventoryModule();

        /// <summary>
        /// Reads 0 when no ServerModule is registered.
        /// </summary>
        public static long UserId => GameSystem.FindModule<ServerModule>()?.UserId ?? 0;
        /// <summary>
        /// BoughtIds starts as an empty set so callers can query it before the first sync.
        /// </summary>
        public static InAppPayInfo InAppPayInfo = new InAppPayInfo() { BoughtIds = new HashSet<string>() };
        public static List<EventInfoRowV2> Events = new List<EventInfoRowV2>();

        public static int StageNumber => Inventory.Client.StageNumber;
        public static int Star => Inventory.Client.Star;
        public static int Coin => Inventory.Client.Coin;
        public static int EventTicket => Inventory.Client.EventTicket;

        internal static InventoryModule Inventory => GameSystem.FindModule<InventoryModule>() ?? detached;

        /// <summary>
        /// Booster slots of the prepare dialog, as StageEnterDirect places them: 0 rocket and butterfly, 1 cube, 2 bomb.
        /// </summary>
        public static ServerItemType BoosterIndexToType(int index)
        {
            switch (index)
            {
                case 0: return ServerItemType.BoosterRocketAndButterfly;
                case 1: return ServerItemType.BoosterCube;
                case 2: return ServerItemType.BoosterBomb;
            }
            return ServerItemType.None;
        }

        /// <summary>
        /// Uses the same slot numbering as BoosterIndexToType; any other index counts 0.
        /// </summary>
        public static int BoosterIndexToCount(int index)
        {
            switch (index)
            {
                case 0: return Inventory.Client.BoosterRnB;
                case 1: return Inventory.Client.BoosterCube;
                case 2: return Inventory.Client.BoosterBomb;
            }
            return 0;
        }

        internal static void Apply(SyncReqV3 sync)
        {
            var server = Inventory.Server;
            // A sync without TotalItems leaves the server item counts unchanged, while StageNumber
            // is always overwritten.
            if (sync.TotalItems != null)
                server.Set(sync.TotalItems);
            server.StageNumber = sync.MainStageNumber;
            if (sync.InAppPayInfo != null)
                InAppPayInfo = sync.InAppPayInfo;
            // A received InAppPayInfo may carry no BoughtIds; an empty set is created so BoughtIds
            // is never null.
            if (InAppPayInfo.BoughtIds == null)
                InAppPayInfo.BoughtIds = new HashSet<string>();
            Events = sync.EventInfos ?? new List<EventInfoRowV2>();
            // The stage before the copy is kept so that CurrentStageUpdated is dispatched only
            // when the client's stage really changes.
            var stage = Inventory.Client.StageNumber;
            // While reports wait in the queue, the client keeps its own counts; it takes the
            // server's totals on a later sync that finds the queue empty.
            if (Model.SyncStorage.Requests.Count == 0)
                Inventory.CopyServerToClient();
            if (Inventory.Client.StageNumber != stage)
                new PlayStageMenu.CurrentStageUpdated().Dispatch();
        }
    }
}
