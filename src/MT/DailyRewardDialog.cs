/*
 * Shows a day-by-day attendance reward dialog in one of two layouts: an eight-day first reward
 * track, or a seven-day basic track that shows reward table A, B or C. A static Show method sets
 * the reward state and hands the dialog to DialogModule. OnSetup then fills DayTrDic with each
 * day's tile and marks past, current and locked days, and InAnimation fills a check mark on the
 * current day. The OK and ad-bonus buttons confirm with different types. OutAnimation reads that
 * type to clear the ad tutorial and to double the counts shown on the current day's items as they
 * fly to the canvas, and may then open a costume reward dialog.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class DailyRewardDialog : Dialog
    {
        /// <summary>
        /// Unknown is the default value; OnSetup returns false for it and GetDailyRewardTableLength
        /// throws on it.
        /// </summary>
        public enum DailyRewardType
        {
            Unknown,
            FirstDailyReward,
            BasicDailyReward
        }

        /// <summary>
        /// Given to each item fly entry as the canvas the reward icons fly across when the dialog
        /// closes.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")]
        Transform canvasTr;

        /// <summary>
        /// Tutorial key: the arrow on the ad button is shown until this key is cleared, and closing
        /// through the ad button clears it.
        /// </summary>
        const string DAILY_REWARD_AD = "DAILY_REWARD_AD";

        /// <summary>
        /// Keyed by 1-based day number. OnSetup fills it and Cleanup empties it; UpdateReward,
        /// InAnimation and OutAnimation all read from it.
        /// </summary>
        protected Dictionary<int, RectTransform> DayTrDic = new Dictionary<int, RectTransform>();
        protected RectTransform RewardsTr;
        [Managed]
        Chore animChore;
        /// <summary>
        /// Pooled arrow spawned in OnSetup and despawned in OutAnimation; the null check in OnSetup
        /// keeps a second setup from spawning another.
        /// </summary>
        GameObject tutorialArrow;

        public override string PrefabName { get { return "UI/AttendanceEventDialog"; } }

        public DailyRewardType RewardType { get; protected set; }
        /// <summary>
        /// The 1-based day rewarded now: its tile shows "Today", earlier days count as past, and
        /// its items fly out on close.
        /// </summary>
        public int LastRewardDayNumber { get; protected set; }
        /// <summary>
        /// Used only by the first track: days up to this number lose their ticket and costume. The
        /// basic track sets it to -1, so no day is excluded.
        /// </summary>
        public int RewardDayNumberInPast { get; protected set; }
        public BasicDailyRewardTable RewardTable { get; protected set; }
        public bool ShowAdButton { get; protected set; }

        /// <summary>
        /// Returns false for an Unknown reward type before any day tile is touched; otherwise it
        /// lays out every day and returns true.
        /// </summary>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            Tr.FindChildByPath<RectTransform>("CloseButton").SetActive(false);
            // Its callers wait for a confirm, so the back key answers as the OK button does.
            Options |= DialogOptions.ConfirmWhenEscpae;
            var addBonusButtonTr = Tr.FindChildByPath<RectTransform>("ButtonArea/AddBonusButton");
            addBonusButtonTr.SetActive(ShowAdButton);
            // The arrow appears only while the ad button is visible and the ad tutorial is not yet
            // cleared.
            if (ShowAdButton && !Tutorial.IsCleared(DAILY_REWARD_AD) && tutorialArrow == null)
            {
                tutorialArrow = PrefabPool.Spawn($"UI/TutorialArrow", addBonusButtonTr, "Arrow");
                tutorialArrow.SetActive(true);
                RectTransform rt = tutorialArrow.transform.RectTransform();
                // Anchors the arrow at the button's right edge, vertically centred, 30 units
                // outward, and turns it 180 degrees.
                rt.anchorMin = Vector2.right * 1f + Vector2.up * 0.5f;
                rt.anchorMax = Vector2.right * 1f + Vector2.up * 0.5f;
                rt.anchoredPosition = new Vector2(30f, 0f);
                tutorialArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            }
            Tr.FindChildByPath("Frame/NewRewards").SetActive(RewardType == DailyRewardType.FirstDailyReward);
            Tr.FindChildByPath("Frame/DailyRewards").SetActive(RewardType == DailyRewardType.BasicDailyReward);

            switch (RewardType)
            {
                case DailyRewardType.FirstDailyReward:
                    RewardsTr = Tr.FindChildByPath<RectTransform>("NewRewards");
                    break;
                case DailyRewardType.BasicDailyReward:
                    RewardsTr = Tr.FindChildByPath<RectTransform>("DailyRewards");
                    break;
                default:
                    return false;
            }
            
            // 8 for the first track and 7 for the basic track; the same count feeds the guide text
            // and the loop below.
            int dayCount = GetDailyRewardTableLength();

            Tr.FindChildByPath<Text>("GuideText/Text").SetLocalizedFormatText("desc_dailyBonusDesc", dayCount);

            // Days run from 1 to dayCount inclusive, matching children named D1, D2 and so on.
            // Dictionary.Add throws on a repeated day, so DayTrDic must have been cleared by
            // Cleanup before a second setup.
            for (var i = 1; i < (dayCount + 1); i++)
            {
                var dayTr = RewardsTr.FindChildByName<RectTransform>("D" + i);
                dayTr.localScale = Vector3.one;

                DayTrDic.Add(i, dayTr);

                var today = (LastRewardDayNumber == i);

                dayTr.FindChildByName<RectTransform>("Day").SetActive(!today);
                dayTr.FindChildByName<RectTransform>("Today").SetActive(today);
                dayTr.FindChildByName<RectTransform>("Check").SetActive(false);

                // Only basic-track days above 2 have a cover. It hides every day past tomorrow:
                // with LastRewardDayNumber 3, days 5 to 7 are covered and day 4 stays visible.
                if (ExistCover(i))
                {
                    dayTr.FindChildByName<RectTransform>("Cover").SetActive(i > LastRewardDayNumber + 1);   
                }
                
                // Must follow the DayTrDic.Add above, because UpdateReward looks the tile up by
                // day.
                UpdateReward(i);
                
                // Past days switch on their UIEffect and ImageSelector components and lose the
                // outline on the day label. With LastRewardDayNumber 3, days 1 and 2 are switched
                // on.
                var turnOn = i < LastRewardDayNumber;
                var uiEffect = dayTr.GetComponentsInChildren<UIEffect>();
                foreach (var effect in uiEffect)
                {
                    effect.enabled = turnOn;
                }

                var imageSelector = dayTr.GetComponentsInChildren<ImageSelector>();
                foreach (var selector in imageSelector)
                {
                    selector.enabled = turnOn;
                }
                
                var outline = dayTr.FindChildByPath<Outline>("Day/Text");
                outline.enabled = !turnOn;
                // Only today's tile pulses, and animChore keeps that pulse chore.
                if (today)
                {
                    animChore = Chore.Execute(AnimChore(dayTr));
                }
            }
            return true;
        }

        /// <summary>
        /// Clearing DayTrDic lets a later OnSetup add the same days again without a duplicate-key
        /// exception.
        /// </summary>
        public override void Cleanup()
        {
            RewardsTr = null;
            DayTrDic.Clear();
            base.Cleanup();
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            if (!IsInteractable)
                return;

            SoundModule.PlaySound("ButtonClick");
            // Ok and Other are the two confirm types; OutAnimation doubles the shown counts and
            // clears the ad tutorial only for Other.
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./AddBonusButton")]
        void Handler_AddBonusButton(InputAssistant.Clicked msg)
        {
            if (!IsInteractable)
                return;

            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Other);
        }

        /// <summary>
        /// The first track always uses table A, and a day counts as already received when its
        /// number is at most rewardDayNumberInPast.
        /// </summary>
        public static DailyRewardDialog Show_FirstDailyReward(int lastRewardDayNumber, int rewardDayNumberInPast, bool showAdButton, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new DailyRewardDialog()
            {
                RewardType = DailyRewardType.FirstDailyReward,
                LastRewardDayNumber = lastRewardDayNumber,
                RewardDayNumberInPast = rewardDayNumberInPast,
                RewardTable = BasicDailyRewardTable.A,
                ShowAdButton = showAdButton,
                Options = options,
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        public static DailyRewardDialog Show_BasicDailyReward(int lastRewardDayNumber, BasicDailyRewardTable rewardTable, bool showAdButton, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new DailyRewardDialog()
            {
                RewardType = DailyRewardType.BasicDailyReward,
                LastRewardDayNumber = lastRewardDayNumber,
                RewardDayNumberInPast = -1,
                RewardTable = rewardTable,
                ShowAdButton = showAdButton,
                Options = options,
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// Clamping keeps the lookup inside the day range: 0 on the basic track selects day 1, and
        /// 9 on the first track selects day 8.
        /// </summary>
        protected override IEnumerator InAnimation()
        {
            yield return base.InAnimation();

            var dayTr = DayTrDic[Mathf.Clamp(LastRewardDayNumber, 1, GetDailyRewardTableLength())];
            var checkImage = dayTr.FindChildByName<Image>("Check");
            checkImage.SetActive(true);
            checkImage.type = Image.Type.Filled;
            checkImage.fillMethod = Image.FillMethod.Horizontal;

            SoundModule.PlaySound("RunwayOpen");

            // Fills the check mark horizontally over 0.3 seconds of frame time. Switching back to
            // Simple afterwards shows it whole, whatever fill the last frame left.
            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var fill = Easing.CubicOutIn(tracker.IntervalRate01);
                checkImage.fillAmount = fill;
                yield return WaitFor.Update();
            }
            
            checkImage.type = Image.Type.Simple;
        }

        /// <summary>
        /// Starts the item fly chore before the base close animation so both run together. It waits
        /// for the chore only after that animation, and then offers any costume the current day
        /// grants.
        /// </summary>
        protected override IEnumerator OutAnimation()
        {
            if (tutorialArrow)
            {
                PrefabPool.Despawn(tutorialArrow);
                tutorialArrow = null;
            }
            if (ConfirmType == DialogConfirmType.Other)
            {
                Tutorial.AddCleared(DAILY_REWARD_AD);
            }
            Chore itemFlyChore = null;

            var itemFlyDatas = new List<TownUtility.ItemFlyData>();
            var todayTr = DayTrDic[LastRewardDayNumber];
            if (todayTr != null)
            {
                // On the basic track the active table's group, for example Reward/B, holds the
                // items; the first track reads Reward directly.
                var rewardTr = todayTr.FindChildByPath(RewardType == DailyRewardType.BasicDailyReward ? $"Reward/{RewardTable}" : "Reward");
                for (int i = 0; i < rewardTr.childCount; i++)
                {
                    var itemTr = rewardTr.GetChild(i);
                    // Hidden children, such as a hidden ticket or whichever of Costume and
                    // CoinReward is off, do not fly.
                    if (!itemTr.GetActiveSelf())
                        continue;
                    var type = TownUtility.GetItemFlyTypeFromName(itemTr.name);
                    if (type == TownUtility.ItemFlyType.Invalid)
                        continue;

                    itemFlyDatas.Add(new TownUtility.ItemFlyData()
                    {
                        Type = type,
                        Tr = itemTr,
                        CanvasTr = canvasTr,
                        FlyDelay = 0.2f,
                        FuncOnSetup = (tr) =>
                        {
                            // For the ad choice, every digit run in the item's text is replaced by
                            // twice the first one found, so "x15" becomes "x30".
                            if(ConfirmType == DialogConfirmType.Other)
                            {
                                var text = tr.FindChildByName<Text>("Text");
                                if (text != null)
                                {
                                    var count = Convert.ToInt32(Regex.Match(text.text, @"\d+").Value);
                                    TextExForLocalize.SetInvariantFont(text, true);
                                    TextExForLocalize.SetText(text, Regex.Replace(text.text, @"\d+", (count * 2).ToString()));
                                }
                            }
                        },
                        FuncOnEnd = () =>
                        {
                            // When an item lands, tracking is switched on for the player status
                            // that matches its fly type.
                            new AttendanceModule.SetTrackModeCall()
                            {
                                TargetStatusType = TownUtility.GetPlayerStatusTypefromItemFlyType(type),
                                Value = true,
                            }.Dispatch(null);
                        },
                    });
                }
            }

            if (0 < itemFlyDatas.Count)
            {
                itemFlyChore = Chore.Execute(TownUtility.ItemFlyChore(itemFlyDatas, 0.1f));
            }

            yield return base.OutAnimation();

            // The fly chore can outlast the close animation, so the costume step waits for it.
            if (itemFlyChore != null && itemFlyChore.IsExecuting)
            {
                yield return WaitFor.Chore(itemFlyChore);
            }

            // With checkDay true, a costume already received (day at most RewardDayNumberInPast)
            // is not offered again.
            var costumeItem = GetRewardCostume(LastRewardDayNumber, checkDay: true);
            if (costumeItem.ItemType != CostumeItemType.Unknown)
            {
                Chore.Execute(TownUtility.CostumeRewardDialogChore(costumeItem, null, null, DialogOptions.AutoCloseChildDialog));
            }
        }

        /// <summary>
        /// Runs until the dialog is neither initialized nor initializing. PingPong repeats 0 to 1
        /// and back every two seconds, so the scale swings between 1 and 1.1. LerpUnclamped keeps
        /// BackOut's overshoot, so it can briefly pass 1.1.
        /// </summary>
        IEnumerator AnimChore(RectTransform tr)
        {
            var startTime = Time.time;
            while(IsInitialized || IsInitializing)
            {
                var t = Time.time - startTime;
                t = Mathf.PingPong(t, 1f);
                t = Easing.CubicIn(t);
                t = Easing.BackOut(t);
                tr.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.1f, 1.1f, 1f), t);
                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Hides the image until a thumbnail arrives. It gives up, leaving the image hidden, if the
        /// request fails, the dialog has closed, or the image was destroyed while waiting.
        /// </summary>
        IEnumerator SetCostumeChore(Image image, CostumeItem costumeItem)
        {
            image.SetActive(false);

            var req = new CostumeThumbnailModule.ThumbnailRequest()
            {
                Item = costumeItem,
            };
            yield return WaitFor.Reply(req);

            if (!req.Success)
            {
                yield break;
            }

            if (!IsInitialized && !IsInitializing)
            {
                yield break;
            }

            if (image == null)
            {
                yield break;
            }

            image.sprite = req.Sprite;
            image.SetActive(true);
        }

        /// <summary>
        /// Throws for Unknown; OnSetup returns before calling it in that case.
        /// </summary>
        int GetDailyRewardTableLength()
        {
            switch (RewardType)
            {
                case DailyRewardType.FirstDailyReward:
                    return 8;
                case DailyRewardType.BasicDailyReward:
                    return 7;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool ExistCover(int day)
        {
            if (RewardType == DailyRewardType.BasicDailyReward)
            {
                return day > 2;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Expects DayTrDic to hold the tile for this day already.
        /// </summary>
        void UpdateReward(int day)
        {
            var dayTr = DayTrDic[day];
            
            switch (RewardType)
            {
                case DailyRewardType.FirstDailyReward:
                {
                    // checkDay is false here so any costume day reaches UpdateCostumeReward. That
                    // method checks again with checkDay true and shows coins instead for a costume
                    // already received.
                    var costume = GetRewardCostume(day, checkDay: false);

                    if (costume.ItemType != CostumeItemType.Unknown)
                    {
                        UpdateCostumeReward(day);
                    }
                    
                    var ticketTr = dayTr.FindChildByPath<RectTransform>("Reward/EventTicket");
                    if (ticketTr != null)
                    {
                        // The event ticket stays visible only on days after RewardDayNumberInPast.
                        ticketTr.SetActive(RewardDayNumberInPast < day);
                    }

                    break;
                }            
                case DailyRewardType.BasicDailyReward:
                {
                    // Exactly one of the three table groups is left active, the one matching
                    // RewardTable.
                    dayTr.FindChildByPath<RectTransform>("Reward/A").SetActive(RewardTable == BasicDailyRewardTable.A);
                    dayTr.FindChildByPath<RectTransform>("Reward/B").SetActive(RewardTable == BasicDailyRewardTable.B);
                    dayTr.FindChildByPath<RectTransform>("Reward/C").SetActive(RewardTable == BasicDailyRewardTable.C);
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shows the costume thumbnail in place of the coin reward for an unreceived costume day;
        /// otherwise it shows coins.
        /// </summary>
        void UpdateCostumeReward(int day)
        {
            var dayTr = DayTrDic[day];
            var costumeItem = GetRewardCostume(day, true);

            if (costumeItem.ItemType != CostumeItemType.Unknown)
            {
                dayTr.FindChildByPath<RectTransform>("Reward/Costume").SetActive(true);
                dayTr.FindChildByPath<RectTransform>("Reward/CoinReward").SetActive(false);
                Chore.Execute(SetCostumeChore(dayTr.FindChildByPath<Image>("Reward/Costume"), costumeItem));
            }
            else
            {
                dayTr.FindChildByPath<RectTransform>("Reward/Costume").SetActive(false);
                dayTr.FindChildByPath<RectTransform>("Reward/CoinReward").SetActive(true);
            }
        }

        /// <summary>
        /// Returns a plain new CostumeItem for the basic track, or for a first-track day already
        /// received when checkDay is set. Callers decide by comparing ItemType with Unknown.
        /// </summary>
        CostumeItem GetRewardCostume(int day, bool checkDay)
        {
            if (RewardType == DailyRewardType.FirstDailyReward)
            {
                if (checkDay && RewardDayNumberInPast >= day)
                {
                    return new CostumeItem();
                }

                return FirstDailyReward.GetRewardCostume(day);
            }

            return new CostumeItem();
        }
    }
}
