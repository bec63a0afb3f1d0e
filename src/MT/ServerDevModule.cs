/*
 * Each developer item request is forwarded to the matching Protocol request and answered with that
 * request's Success flag once its reply arrives. Both handlers go through TakeTotals. TakeTotals
 * stores any returned totals as the server inventory. It copies them to the client inventory only
 * when SyncStorage has no pending requests.
 */
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Developer requests that add to or set the player's items on the server; the new totals are
    /// shown once no report waits to be sent.
    /// </summary>
    public class ServerDevModule : Module
    {
        public class DevAddItemReq : SuccessRequestBase
        {
            public ServerItem Item;
        }

        public class DevSetItemReq : SuccessRequestBase
        {
            public ServerItem Item;
        }

        [RequestHandler]
        IEnumerator Handler(DevAddItemReq req)
        {
            var add = new Protocol.DevAddItemReq() { Item = req.Item };
            yield return WaitFor.Reply(add);
            // Totals are taken before the reply, so the inventory is already updated when the
            // caller's wait ends.
            TakeTotals(add.Success, add.TotalItems);
            req.ReplyResult(add.Success);
        }

        [RequestHandler]
        IEnumerator Handler(DevSetItemReq req)
        {
            var set = new Protocol.DevSetItemReq() { Item = req.Item };
            yield return WaitFor.Reply(set);
            TakeTotals(set.Success, set.TotalItems);
            req.ReplyResult(set.Success);
        }

        static void TakeTotals(bool success, System.Collections.Generic.List<ServerItem> totals)
        {
            // A failed reply, or one without totals, leaves both inventories unchanged.
            if (!success || totals == null)
                return;
            SyncResources.Inventory.Server.Set(totals);
            // While SyncStorage still holds requests, only the server copy changes and the client
            // copy is left as it is.
            if (SyncStorage.Requests.Count == 0)
                SyncResources.Inventory.CopyServerToClient();
        }
    }
}
