using System.Collections;
using Melvezo;
using MT.Common;
using MT.Protocol;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// In-stage items: while an item button is active, a tap on a cell uses that item there
    /// (eraser: one tile; scissors: the row; hammer: the cell and the eight around it) and spends one.
    /// </summary>
    public class ItemModule : Module
    {
        public class StateUpdated : MessageBase { }
        public class UseFinished : MessageBase { public ItemType ItemType; public PointI Cell; }
        public class Cancel : MessageBase { }
        public class EraserBuyRequest : RequestBase { }
        public class ScissorsBuyRequest : RequestBase { }
        public class HammerBuyRequest : RequestBase { }

        public class IsItemUsableQuery : QueryBase
        {
            public PointI Cell;
            public bool IsItemUsable;
        }

        const string SCISSORS_FX = "FX/Prefab/Fx_scissors_cut_01";

        ItemType activeItem = ItemType.Unknown;

        Inventory Inventory { get { return GameSystem.FindModule<InventoryModule>().Client; } }

        public int EraserCount { get { return Inventory.Eraser; } }
        public int ScissorsCount { get { return Inventory.Scissors; } }
        public int HammerCount { get { return Inventory.Hammer; } }

        public bool IsInfinity(ItemType itemType)
        {
            return Scouter.IsActive();
        }

        public static bool IsUnlocked(StagePlayInfo playInfo, ItemType itemType)
        {
            // Unlocked by the stage being played or by the player's progress.
            var level = Mathf.Max(playInfo.StageNumber, SyncResources.StageNumber);
            switch (itemType)
            {
                case ItemType.Eraser: return Model.BoosterOptions.EraserUnlockLevel <= level;
                case ItemType.Scissors: return Model.BoosterOptions.ScissorsUnlockLevel <= level;
                case ItemType.Hammer: return Model.BoosterOptions.HammerUnlockLevel <= level;
                default: return false;
            }
        }

        [RequestHandler]
        IEnumerator Handler(EraserBuyRequest req)
        {
            yield return Buy(PurchaseKind.Eraser, Model.BoosterOptions.EraserPrice);
            yield return Exit.Reply(req);
        }

        [RequestHandler]
        IEnumerator Handler(ScissorsBuyRequest req)
        {
            yield return Buy(PurchaseKind.Scissor, Model.BoosterOptions.ScissorPrice);
            yield return Exit.Reply(req);
        }

        [RequestHandler]
        IEnumerator Handler(HammerBuyRequest req)
        {
            yield return Buy(PurchaseKind.Hammer, Model.BoosterOptions.HammerPrice);
            yield return Exit.Reply(req);
        }

        /// <summary>
        /// Buys one pack from the game server with coins; the counts come with its reply. Short of
        /// coins, it opens the coin shop instead.
        /// </summary>
        IEnumerator Buy(PurchaseKind kind, int price)
        {
            if (SyncResources.Coin < price)
            {
                yield return DialogSequence.PurchaseCoin(true);
                yield break;
            }
            var purchase = PurchaseHelper.WaitForPurchaseReturn(kind);
            yield return purchase;
            if (purchase.Value)
                new StateUpdated().Dispatch();
        }

        [Handler]
        void Handler(ItemButton.Activated msg)
        {
            activeItem = msg.ItemButton is EraserButton ? ItemType.Eraser
                : msg.ItemButton is ScissorsButton ? ItemType.Scissors
                : msg.ItemButton is HammerButton ? ItemType.Hammer : ItemType.Unknown;
        }

        [Handler]
        void Handler(ItemButton.Deactivaed msg)
        {
            activeItem = ItemType.Unknown;
        }

        /// <summary>
        /// The back key, or a press off the board, puts the chosen item down.
        /// </summary>
        [Handler]
        void Handler(StageInputModule.Canceled msg)
        {
            new Cancel().Dispatch();
        }

        [Handler]
        bool Handler(IsItemUsableQuery query)
        {
            var grid = EntitySystem.Get<Grid>();
            var tile = grid != null ? grid.GetTile(query.Cell) : null;
            query.IsItemUsable = tile != null && tile.IsKindOfIdleState() && !grid.IsLocked(query.Cell);
            return true;
        }

        [Handler]
        void Handler(StageInputModule.Tap msg)
        {
            if (activeItem == ItemType.Unknown)
                return;

            var query = new IsItemUsableQuery { Cell = msg.TargetCell };
            if (!query.Query() || !query.IsItemUsable)
            {
                new Cancel().Dispatch();
                return;
            }

            var item = activeItem;
            activeItem = ItemType.Unknown;
            Use(item, msg.TargetCell);
            if (!IsInfinity(item))
                Spend(item);
            new StateUpdated().Dispatch();
            new UseFinished { ItemType = item, Cell = msg.TargetCell }.Dispatch();
        }

        void Use(ItemType item, PointI cell)
        {
            var grid = EntitySystem.Get<Grid>();
            var stage = EntitySystem.Get<Stage>();
            switch (item)
            {
                case ItemType.Eraser:
                    grid.GetTile(cell).DestroyCompletely(stage, DestroyType.Item);
                    break;
                case ItemType.Scissors:
                    // A blade cuts from the cell after its start: the left one starts right of the tapped cell, the
                    // right one on it, so the whole row is cut. Each plays the cut effect at the tapped cell.
                    System.Action<ScissorsStraightBomb> fx = bomb => { bomb.FxName = SCISSORS_FX; bomb.FxOrigin = cell; };
                    Bomb<ScissorsStraightBomb>.Spawn(stage, cell + PointI.Right, PointI.Left, stage.DeployedTileCount, fx);
                    Bomb<ScissorsStraightBomb>.Spawn(stage, cell, PointI.Right, stage.DeployedTileCount, fx);
                    break;
                case ItemType.Hammer:
                    for (int y = -1; y <= 1; ++y)
                    {
                        for (int x = -1; x <= 1; ++x)
                        {
                            var tile = grid.GetTile(cell + new PointI(x, y));
                            if (tile != null && tile.IsActive())
                                tile.Destroy(stage, DestroyType.Item, Tile.DestroyAnimation.Fade);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reported to the game server (ItemUsedReq), which counts it and sends the totals back.
        /// </summary>
        void Spend(ItemType item)
        {
            var type = item == ItemType.Eraser ? ServerItemType.Eraser : item == ItemType.Scissors ? ServerItemType.Scissors : ServerItemType.Hammer;
            GameSystem.FindModule<SyncReportModule>().UseItem(ServerItem.NewStackable(type, 1));
        }
    }
}
