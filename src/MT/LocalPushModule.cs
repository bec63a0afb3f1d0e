using System;
using System.Linq;
using Melvezo;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Hands the saved local pushes (BasicStorage.LocalPushes) to the publisher SDK: those still to
    /// come are reserved unless pushes are turned off, past ones dropped. Pushes saved by a build of
    /// another LocalPushVersion are cancelled and dropped.
    /// </summary>
    public class LocalPushModule : Module
    {
        const int VERSION = 1;

        [Injection] ToyModule toyModule;

        public override void OnRegistered()
        {
            if (toyModule == null)
                return;
            bool isOld = BasicStorage.LocalPushVersion != VERSION;
            foreach (var push in BasicStorage.LocalPushes.Values.ToList())
            {
                toyModule.CancelLocalPush(push.Key);
                if (isOld || push.Date <= DateTime.Now)
                    BasicStorage.LocalPushes.Remove(push.Key);
                else if (BasicStorage.IsLocalPushEnabled)
                    toyModule.ReserveLocalPush(push.Key, push.GetLocalizedString(), push.Date, null, push.BadgeNumber);
            }
            BasicStorage.LocalPushVersion = VERSION;
            StorageModule.Save<BasicStorage>();
        }
    }
}
