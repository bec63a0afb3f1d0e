/*
 * Drives a town menu slot for the limited costume sale from the event schedule. It is displayable
 * only while a "LimitedCostume" event is active and Level.IsCleared(12) holds. Becoming visible
 * starts a chore that writes the remaining time every game second; when the event ends, the chore
 * asks for a visibility refresh, and schedule updates do the same. A click plays a sound and waits
 * until the SaintPatrickEventDialog closes.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Town slot of the limited costume sale (scheduled as a "LimitedCostume" event); opens the
    /// sale dialog and counts down to the end of the sale.
    /// </summary>
    public class LimitedCostumeMenu : MenuSlotEntity
    {
        public const string EVENT_TYPE = "LimitedCostume";

        /// <summary>
        /// Set when the sale should pop up by itself at the next town popup sequence.
        /// </summary>
        public static bool NeedAutoPopUp = false;

        [Injection] EventScheduleModule eventScheduleModule;

        [Prefab("Town/Menu/LimitedCostume", "UIRoot/TownMenuCanvas", "LimitedCostume")]
        public override RectTransform RectTr { get; protected set; }

        [Prefab("Town/Menu/LimitedCostume", null, null)]
        public override Button Button { get; protected set; }

        [Prefab("Town/Menu/LimitedCostume", null, null, ChildPath = "Timer/Text")]
        public Text TimeText { get; protected set; }

        [Managed] Chore timerChore;

        public SaintPatrickEventDialog ShowEventDialog
        {
            // Each read of this property opens a new dialog, closed automatically or by a touch
            // outside.
            get { return SaintPatrickEventDialog.Show(DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside); }
        }

        protected override bool OnSetup()
        {
            // Runs on every visibility check: the old timer is always cleaned up, and a new one
            // starts only when the tags allow it and the sale is displayable. So one timer runs
            // while shown and none while hidden.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref timerChore);
                if (value && IsDisplayable())
                {
                    timerChore = Chore.Execute(TimerChore);
                    return true;
                }
                return false;
            };
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            CheckVisibleCondition = null;
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/LimitedCostume")]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick", 1f, 0f);
            yield return ShowEventDialog.WaitForClose();
        }

        [Handler]
        void Handler(EventScheduleModule.EventInfoUpdated msg)
        {
            RefreshVisible();
        }

        public bool IsOnSale()
        {
            return eventScheduleModule.GetActiveEvent(EVENT_TYPE) != null;
        }

        public TimeSpan GetRemainTimeSpan()
        {
            var info = eventScheduleModule.GetActiveEvent(EVENT_TYPE);
            return info == null ? TimeSpan.Zero : info.GetRemainTimeFromClock(TimeModule.Now());
        }

        public bool IsAllCollected()
        {
            // Every item of every bundle must already be in CostumeStorage.CollectCostumes; one
            // missing item gives false, and no bundles at all give true.
            foreach (var bundle in SaintPatrickEventDialog.EVENT_ITMES)
            {
                foreach (var item in bundle.Items)
                {
                    if (!CostumeStorage.CollectCostumes.Contains(item))
                        return false;
                }
            }
            return true;
        }

        public override float GetPriority()
        {
            // Less time left gives a higher priority: 10 hours left gives 990, 2.5 hours gives
            // 997.5, and no active event gives 1000.
            return 1000 - (float)GetRemainTimeSpan().TotalHours;
        }

        public override bool IsDisplayable()
        {
            return Level.IsCleared(12) && IsOnSale();
        }

        IEnumerator TimerChore()
        {
            while (IsOnSale())
            {
                TimeText.SetLocalizedTimeSpan(GetRemainTimeSpan());
                yield return WaitFor.GameSeconds(1);
            }
            RefreshVisible();
        }
    }
}
