/*
 * Shows a town menu slot for the nonstop event with a countdown of its remaining time, and sends
 * the player to the event region when tapped. While the slot is visible, a chore refreshes the
 * timer every second. Once the event is no longer available, the chore reruns the visibility check
 * and stops.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class NonstopEventMenu : MenuSlotEntity
    {
        public override MenuType MenuType
        {
            get { return MenuType.NonstopEvent; }
        }

        [Prefab(
            "Town/Menu/NonstopEvent",
            "UIRoot/TownMenuCanvas",
            "NonstopEvent"
        )]
        public override RectTransform RectTr { get; protected set; }

        [Prefab("Town/Menu/NonstopEvent")]
        public override Button Button { get; protected set; }

        [Prefab("Town/Menu/NonstopEvent", ChildPath = "Timer/Text")]
        public Text TimeText { get; protected set; }

        [Injection]
        private NonstopEventModule nonstopEventModule;

        [Injection]
        private NonstopEventDataManager dataManager;

        [Injection]
        private TownModule townModule;

        [Managed]
        private Chore updateChore;

        protected override bool OnSetup()
        {
            // Every visibility check first stops any running timer chore, then starts a new one
            // only when the slot will be shown, so at most one timer runs.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref updateChore);

                if (value && IsDisplayable())
                {
                    updateChore = Chore.Execute(UpdateChore);

                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/NonstopEvent", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Taps do nothing once the event is unavailable or the slot is hidden.
            if (!nonstopEventModule.IsEventAvailable())
            {
                yield break;
            }

            if (!IsVisible)
            {
                yield break;
            }

            SoundModule.PlaySound("ButtonClick");

            yield return nonstopEventModule.MoveToEventRegion();
        }

        /// <summary>
        /// Less remaining time gives a larger value: 24 hours left gives 976, and 2 hours left
        /// gives 998.
        /// </summary>
        public override float GetPriority()
        {
            var remainTime = dataManager.GetRemainTime();

            return 1000f - (float) remainTime.TotalHours;
        }

        /// <summary>
        /// The slot also stays hidden while the current region is the one excluded by id here.
        /// </summary>
        public override bool IsDisplayable()
        {
            return nonstopEventModule.IsEventAvailable() && townModule.GetCurrentRegionId() != "JustinStudio";
        }

        private IEnumerator UpdateChore()
        {
            while (true)
            {
                if (!nonstopEventModule.IsEventAvailable())
                {
                    // The refresh is wrapped in Exitable.Action and the loop ends, so no further
                    // timer updates run after the event becomes unavailable.
                    Exitable.Action(() => RefreshVisible());
                    break;
                }

                var remainTime = dataManager.GetRemainTime();
                TextExForLocalize.SetLocalizedTimeSpan(TimeText, remainTime);

                yield return WaitFor.Seconds(1f);
            }
        }
    }
}
