using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// Buys a coin-priced kind (full hearts, battery packs, more moves…) from the game server and
    /// takes the player's totals from its reply.
    /// </summary>
    public static class PurchaseHelper
    {
        /// <summary>
        /// Its Value is true only when the server accepted the purchase.
        /// </summary>
        public static ChoreReturnEnumerator<bool> WaitForPurchaseReturn(PurchaseKind kind)
        {
            return ChoreReturn.Call(Purchase(kind));
        }

        static IEnumerator<ChoreReturn<bool>> Purchase(PurchaseKind kind)
        {
            var req = new PurchaseReq { Kind = kind };
            yield return WaitFor.Reply(req);

            if (req.Success && req.TotalItems != null)
            {
                // As with a sync: the client takes the totals unless reports still wait to be sent.
                var inventoryModule = GameSystem.FindModule<InventoryModule>();
                inventoryModule.Server.Set(req.TotalItems);
                if (Model.SyncStorage.Requests.Count == 0)
                    inventoryModule.CopyServerToClient();
            }

            yield return ChoreReturn.Return(req.Success);
        }
    }
}
