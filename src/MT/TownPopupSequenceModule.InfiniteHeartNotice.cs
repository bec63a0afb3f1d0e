using System;
using System.Collections.Generic;
using Melvezo;
using MT.Model;

namespace MT
{
    public partial class TownPopupSequenceModule
    {
        const string INFINITE_HEART_NOTICED_KEY = "INFINITE_HEART_NOTICED_END";

        /// <summary>
        /// While infinite hearts last, tells the player once per granted period with the heart
        /// dialog, which then shows the time left. True when it was shown.
        /// </summary>
        IEnumerator<ChoreReturn<bool>> InfiniteHeartUseChore()
        {
            if (!Heart.CurrentState.InfiniteStatus)
                yield break;

            if (StashStorage.GetDateTime(INFINITE_HEART_NOTICED_KEY, DateTime.MinValue) == BasicStorage.InfiniteHeartEndTime)
                yield break;

            StashStorage.SetDateTime(INFINITE_HEART_NOTICED_KEY, BasicStorage.InfiniteHeartEndTime);
            StorageModule.Save<StashStorage>();

            var dialog = BuyHeartDialog.Show(Heart.BUY_PRICE);
            yield return (ChoreReturn<bool>)ChoreReturn.Control(dialog.WaitForClose());
            yield return ChoreReturn.Return(true);
        }
    }
}
