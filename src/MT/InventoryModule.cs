/*
 * Keeps one Inventory for server-reported counts and one for the client, and once registered only
 * the client copy dispatches ItemUpdated messages. CopyServerToClient pushes server values into
 * the client, so only differing counts are announced.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System.Collections.Generic;

namespace MT
{
    public class InventoryModule : Module
    {
        public Inventory Client = new Inventory();
        public Inventory Server = new Inventory();

        public override void OnRegistered()
        {
            Client.IsNotifyingEnabled = true;
        }

        public void CopyServerToClient()
        {
            Server.CopyTo(Client);
        }

        /// <summary>
        /// Every costume in the list is added to CostumeStorage, and storage is saved once after
        /// the loop, only if at least one was found.
        /// </summary>
        public void ReceiveCostumes(List<ServerItem> items)
        {
            bool isExsistCostume = false;
            foreach(var item in items)
            {
                if (item.Type == ServerItemType.Costume)
                {
                    CostumeItem costumeItem = CostumeItem.FromUniqueKey(item.Desc);
                    CostumeStorage.CollectCostumes.Add(costumeItem);
                    isExsistCostume = true;
                }
            }
            if(isExsistCostume == true)
            {
                StorageModule.SaveNow<CostumeStorage>(); 
            }
        }
    }
}
