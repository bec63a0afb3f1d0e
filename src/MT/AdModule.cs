/*
 * Runs rewarded video ads for eleven in-game ad units that all share one RewardedAd instance,
 * keyed by AdKind in the ads dictionary. Show starts ShowChore, which loads the ad for the
 * player's current tier, shows it with retries, waits for RewardedAd.Closed and then branches to
 * EndChore (reward dialog and fly animation) or CancelChore. Every ending goes through
 * ProcessAdWatchFinished, which preloads the next ad and dispatches WatchFinished. A failed load
 * or show starts a shared 600-second cooldown that IsAvailable applies to some ad kinds. SendEvent
 * reports each outcome with the time measured since the show started.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace MT
{
    public class AdModule : Module
    {
        /// <summary>
        /// Dispatched by ProcessAdWatchFinished; one instance is reused, so its fields hold the
        /// latest kind and result.
        /// </summary>
        public class WatchFinished : MessageBase
        {
            public AdKind AdKind;
            public bool Success;
        }

        [SceneObject("UIRoot/DialogCanvas")]
        Canvas dialogCanvas;

        [Injection]
        RewardBasedVideoAd rewardBasedVideo;

        [Injection]
        SyncReportModule syncModule;

        [Injection]
        ToyModule toyModule;

        [Injection]
        ServerModule serverModule;

        [Injection]
        TimeModule timeModule;

        /// <summary>
        /// Holds one unit per AdKind, filled once by OnRegistered; lookups for an unregistered kind
        /// return null and callers treat that as unavailable.
        /// </summary>
        EnumDictionary<AdKind, AdUnit> ads = new EnumDictionary<AdKind, AdUnit>();
        /// <summary>
        /// One ad object serves all kinds; its UnitId is switched by PrepareRewardedAd whenever the
        /// player's tier changes.
        /// </summary>
        RewardedAd rewardedAd = new RewardedAd();
        
        const float FAIL_COOTIME = 600f;
        [Managed] Chore adChore;
        /// <summary>
        /// Set after a failed watch and shared by all kinds, so one failure blocks every kind
        /// listed in IsUseFailCoolTime for the whole interval.
        /// </summary>
        TimeTracker failCoolTimeTracker;

        WatchFinished watchFinishedMsg = new WatchFinished();

        AnalyticsController.Event eventCall = new AnalyticsController.Event();
        /// <summary>
        /// Started at the beginning of ShowChore and stopped by the first SendEvent, so ElapsedTime
        /// covers the span from the show request to the first reported outcome.
        /// </summary>
        Stopwatch showSw = new Stopwatch();

        /// <summary>
        /// 광고를 보는 중인지 여부(값을 초기화해서 ShowAd를 통하지 않고 광고를 보는 예가 있으므로 호출에 이 값을 사용하면 문제가 생길 수 있음).
        /// </summary>
        public bool IsWatching => adChore != null && adChore.IsExecuting;

        #region Initialize
        /// <summary>
        /// Each unit is set up before it is stored, so its Kind and Reward can be read right after
        /// registration.
        /// </summary>
        public override void OnRegistered()
        {
            AddAdUnit(new MailBoxAdUnit());
            AddAdUnit(new TodoListAdUnit());
            AddAdUnit(new BonusHeartAdUnit());
            AddAdUnit(new BonusMoveAdUnit());
            AddAdUnit(new DoubleBonusRewardAdUnit());
            AddAdUnit(new BonusBatteryPackAdUnit());
            AddAdUnit(new LevelContinueAdUnit());
            AddAdUnit(new CoinShopAdUnit());
            AddAdUnit(new BonusCostumeAdUnit());
            AddAdUnit(new BonusTicketAdUnit());
            AddAdUnit(new DailyRewardAdUnit());
        }

        /// <summary>
        /// Releases the shared ad first, then drops the unit lookup and the AdUnit entities.
        /// </summary>
        public override void OnUnregistering()
        {
            rewardedAd.Cleanup();
            ads.Clear();
            EntitySystem.Cleanup<AdUnit>();
        }
        #endregion

        #region DevCommad
        /// <summary>
        /// 광고 시간을 초기화합니다. 개발용 테스트 명령어 입니다.
        /// </summary>
        [DevCommand("MT Progress", "광고 시청 시간 초기화")]
        void ResetWatchTime()
        {
            // 광고 시청 시간을 갱신합니다. 인자로는 초기화 시킬 광고의 종류를 넣어줍니다.
            // 값을 넣지 않는다면 광고 종류 상관없이 시청 시간 초기화가 가능한 광고를 초기화 할 수 있습니다.
            AdUnit.DevResetWatchTimeCall call = new AdUnit.DevResetWatchTimeCall();
            // Sent without a kind, so it applies to every unit whose watch time can be reset.
            call.Dispatch();
        }
        #endregion

        /// <summary>
        /// 배터리팩 계측 관련 테스트 용입니다.
        /// </summary>
        [DevCommand("MT", "배터리팩 광고 집계 테스트")]
        private IEnumerator TestAdTracking()
        {
            // Fixed at 1, so this command always reports the first tier's event names, such as
            // AD_BATTERY_T1_IMP.
            var tier = 1;
            NxAdsModule.TrackingEvent("AD_BATTERY", /*logToStringMode :*/ true);
            NxAdsModule.TrackingEvent($"AD_BATTERY_T{tier}_IMP");
            NxAdsModule.TrackingEvent($"AD_BATTERY_T{tier}_USER", /*logToStringMode :*/ true);

            var confirmDialog = BasicDialog.Show(string.Format("티어 {0} 집계가 정상적으로 처리 되었습니다.", tier), "확인", DialogOptions.AutoClose);
            yield return confirmDialog.WaitForClose();
        }

        #region ModuleMessageHandler
        /// <summary>
        /// Preloads an ad as soon as the app enters Stage or Town, so Show usually finds it ready.
        /// </summary>
        [Handler]
        void Handler(AppStateModule.StateChanged msg)
        {
            if (msg.State == AppStateModule.State.Stage ||
                msg.State == AppStateModule.State.Town)
            {
                PrepareRewardedAd();
            }
        }
             
        [Handler]
        private IEnumerator Handler(Execution.Focused msg)
        {
            if (!msg.Focus)
                yield break;

            // Waits a second after focus returns before asking for the app state; when the state
            // query fails, nothing is preloaded.
            yield return WaitFor.Seconds(1.0f);

            AppStateModule.StateQuery qry = new AppStateModule.StateQuery();

            if (qry.Query() == false)
                yield break;

            if (qry.State == AppStateModule.State.Stage ||
                qry.State == AppStateModule.State.Town)
            {
                PrepareRewardedAd();
            }
        }
        #endregion

        #region Public Method
        // 받을 수 있는지 체크
        public bool IsAvailable(AdKind kind)
        {
            // The UseRewardAd config flag turns every kind off at once.
            if (!GameSystem.IsConfigOn("UseRewardAd"))
                return false;

            AdUnit ad = ads.GetOrDefault(kind);
            if (ad == null)
                return false;

            // Only kinds listed in IsUseFailCoolTime wait for the cooldown; a null tracker means
            // no failure has happened yet.
            if (IsUseFailCoolTime(ad) && failCoolTimeTracker != null && !failCoolTimeTracker.IsIntervalOver)
                return false;

            return ad.IsAvailable();
        }

        /// <summary>
        /// Apart from checking that the kind is registered, the answer depends only on the shared
        /// ad. An ad loaded for an earlier tier counts as not loaded: if the player moved from
        /// stage 11 to stage 12, the tier 1 unit no longer matches tier 3.
        /// </summary>
        public bool IsLoaded(AdKind kind)
        {
            AdUnit ad = ads.GetOrDefault(kind);
            if (ad == null)
                return false;

            //여러 광고를 준비하는 방식상 설정한 광고의 ID와 현재 설정된 광고의 ID가 일치하는지 먼저 체크해야함.
            return (rewardedAd.UnitId == GetRewardBasedVideoUnitId() && rewardedAd.IsLoaded);
        }

        /// <summary>
        /// Returns true once the kind exists, whether or not loading later succeeds.
        /// </summary>
        public bool Load(AdKind kind)
        {
            AdUnit ad = ads.GetOrDefault(kind);
            if (ad == null)
                return false;

            PrepareRewardedAd();
            return true;
        }

        /// <summary>
        /// 리워드 광고 준비
        /// </summary>
        private void PrepareRewardedAd()
        {
            // Setup runs only when the tier's unit id differs, so calling this again with the same
            // tier just reloads when nothing is loaded.
            String unitId = GetRewardBasedVideoUnitId();
            if (rewardedAd.UnitId != unitId)
                rewardedAd.Setup(unitId);

            if (!rewardedAd.IsLoaded)
                rewardedAd.LoadAd();
        }

        // 광고보기
        public bool Show(AdKind kind)
        {
            // Only one watch can run at a time; a second request is refused instead of queued.
            if (IsWatching)
            {
                Debug.LogError("이미 다른 광고가 재생중입니다.");
                return false;
            }
            AdUnit ad = ads.GetOrDefault(kind);
            if (ad == null)
                return false;

            adChore = Chore.Execute<AdUnit>(ShowChore, ad);
            // Returns whether the chore is still running just after it starts.
            return adChore.IsExecuting;
        }

        /// <summary>
        /// 시청된 모든 광고리워드 비디오의 합계를 리턴한다.
        /// </summary>
        /// <returns></returns>
        public int GetRewardedVideoTotalWatchCount()
        {
            // Adds up CumulativeWatchCount over all registered units.
            int sum = 0;
            foreach (AdUnit unit in ads.Values)
            {
                sum += unit.CumulativeWatchCount;
            }

            return sum;
        }

        /// <summary>
        /// Only cooldown-based units have a next watch time; any other or missing kind returns
        /// DateTime.MaxValue.
        /// </summary>
        public DateTime GetNextWatchTime(AdKind kind)
        {
            CoolTimeAdUnit ad = ads.GetOrDefault(kind) as CoolTimeAdUnit;
            return null != ad ? ad.NextWatchTime : DateTime.MaxValue;
        }

        public static bool IsPaidUser()
        {
            var p = SyncResources.InAppPayInfo;
            // Any of the three coin purchases or any entry in BoughtIds counts as paid.
            return p.IsCoin1Bought || p.IsCoin2Bought || p.IsCoin3Bought || p.BoughtIds.Count > 0;
        }

        /// <summary>
        /// Tiers come in pairs by stage band, with the higher tier for paid users. Stage 5 unpaid
        /// gives 1, stage 20 paid gives 4, and stage 36 or later gives 5 or 6.
        /// </summary>
        public static int GetTier()
        {
            if (SyncResources.StageNumber < 12)
                return IsPaidUser() ? 2 : 1;
            if (SyncResources.StageNumber < 36)
                return IsPaidUser() ? 4 : 3;
            return IsPaidUser() ? 6 : 5;
        }
        #endregion

        #region Private Method
        // Ad Watch Chore
        private IEnumerator ShowChore(AdUnit ad)
        {
            // Availability Check
            if (ad.IsAvailable() == false)
            {
                // The unit's own check runs again at watch time, because its state can change
                // after the caller's IsAvailable check.
                ProcessAdWatchFinished(ad, false);
                yield break;
            }

            if (Application.isEditor)
            {
                // In the editor, EditorDummyShowChore decides the result without a real ad.
                yield return Exit.AndContinue(EditorDummyShowChore(ad));
            }

            // Show Stopwatch
            showSw.Reset();
            showSw.Start();

            bool result = false;

            #region Load, Show
            DateTime startTime = timeModule.ClockTime;
            // Allows three attempts, with tryCount at 1, 2 and 3. The first show is silent, and
            // only the second and third show an error dialog. A load failure ends the loop at once
            // without another attempt.
            int tryCount = 0;
            while (!result && tryCount <= 2)
            {
                // Loading RewardedAd
                tryCount++;

                // Load...
                ChoreReturnEnumerator<bool> loadRewardedAdChore = ChoreReturn.Call<bool>(LoadRewardedAdChore(ad));
                yield return loadRewardedAdChore;

                // LoadFail...
                if (loadRewardedAdChore.Value == false)
                    break;

                // Show...
                startTime = timeModule.ClockTime;
                ChoreReturnEnumerator<bool> showRewardedAdChore = ChoreReturn.Call<bool>(ShowRewardedAdChore(tryCount < 2));
                yield return showRewardedAdChore;

                // ShowFail...
                if (showRewardedAdChore.Value == false)
                {
                    // 이벤트 콜백이 AdReward를 리턴한 이후 쿠키가 사라져서 광고 이벤트 콜백이 불리지 않는 문제가 있음
                    // 즉, 광고가 끝나고 어신캔이 불려도 성공처리가 되지 않아 복구 불가
                    // 따라서, 고착되지 않도록 초기화
                    rewardedAd.Cleanup();
                    // Goes back to the load step while attempts remain, and the ad is loaded again
                    // before the next show.
                    continue;
                }

                result = true;
            }

            if (result == false)
            {
                // A load failure or three show failures end here: the shared 600-second cooldown
                // starts and the watch is recorded as failed.
                failCoolTimeTracker = TimeTracker.Create(FAIL_COOTIME, ClockType.DateTime);
                ad.UpdateWatchTime(false);
                ProcessAdWatchFinished(ad, false);
                yield break;
            }

            // Update
            ad.UpdateWatchTime(true);

            // Waitting
            ChoreSignalMessage<RewardedAd.Closed> closedChore = WaitFor.Message<RewardedAd.Closed>();
            yield return closedChore;

            TimeSpan elapsedTime = timeModule.ClockTime - startTime;
            Debug.Log("광고 시청 소요시간: " + elapsedTime.TotalSeconds);

            // Closing after more than 14 seconds counts as completion even without an earned
            // reward. For example, closing at 20 seconds with no reward goes to EndChore with
            // isEarnedReward false and reports CompletedWithCancel.
            if (closedChore.Message.IsEarnedReward || elapsedTime.TotalSeconds > 14)
            {
                // Show End
                yield return Exit.AndContinue(EndChore(ad, closedChore.Message.IsEarnedReward));
            }
            else
            {
                // Show Cancel
                yield return Exit.AndContinue(CancelChore(ad));
            }
            #endregion
        }

        /// <summary>
        /// The outcome is chosen by DebugOptions.EditorAdSuccess. Failure starts the same cooldown
        /// as a real failure.
        /// </summary>
        private IEnumerator EditorDummyShowChore(AdUnit ad)
        {
            // 에디터에선 예상 동작으로 작동시킵니다.
            if (DebugOptions.EditorAdSuccess)
            {
                ad.UpdateWatchTime(true);
                yield return WaitFor.Update();
                yield return Exit.AndContinue(EndChore(ad, true));
            }
            else
            {
                failCoolTimeTracker = TimeTracker.Create(FAIL_COOTIME, ClockType.DateTime);
                yield return BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
                ad.UpdateWatchTime(false);
                ProcessAdWatchFinished(ad, false);
            }
        }

        private IEnumerator<ChoreReturn<bool>> LoadRewardedAdChore(AdUnit ad)
        {
            // A loaded ad for the current tier's unit id needs no new load.
            if (rewardedAd.UnitId == GetRewardBasedVideoUnitId() && rewardedAd.IsLoaded)
            {
                yield return ChoreReturn.Return<bool>(true);
            }

            ChoreReturnEnumerator<RewardedAd.Loaded> tryLoadRewardedAdChore = ChoreReturn.Call<RewardedAd.Loaded>(TryLoadRewardedAdChore(10f));
            yield return ChoreReturn.Control(tryLoadRewardedAdChore);

            // A null result means the user pressed cancel on the delayed-request prompt. A result
            // whose Success is false comes from the ad itself, and its message chooses the text
            // shown.
            if (tryLoadRewardedAdChore.Value == null)
            {
                SendEvent("AdWatchFinished", "LoadCanceled", showSw, ad.Kind.ToString());

                yield return ChoreReturn.Control(BasicDialog.Wait(I18N.GetText("desc_canceledAd"), I18N.GetText("btn_ok")
                    , DialogOptions.AutoCloseChildDialog));
                yield return ChoreReturn.Return<bool>(false);
            }
            else if (tryLoadRewardedAdChore.Value.Success == false)
            {
                SendEvent("AdWatchFinished", "LoadFailed", showSw, ad.Kind.ToString());

                yield return ChoreReturn.Control(BasicDialog.Wait(GetDisplayReasonFromMessage(tryLoadRewardedAdChore.Value),
                    I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog));
                yield return ChoreReturn.Return<bool>(false);
            }
            else
            {
                yield return ChoreReturn.Return<bool>(true);
            }
        }

        /// <summary>
        /// Blocks input while it waits up to the timeout for RewardedAd.Loaded. After the timeout
        /// it shows a prompt with a cancel button and waits with no limit for either the load or
        /// the button.
        /// </summary>
        private IEnumerator<ChoreReturn<RewardedAd.Loaded>> TryLoadRewardedAdChore(float timeout)
        {
            // Block Input
            InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            // Try Load
            ChoreSignalMessage<RewardedAd.Loaded> waitWithExpire = WaitFor.Message<RewardedAd.Loaded>();
            // The wait is registered and given its expiry before PrepareRewardedAd, so a Loaded
            // message raised during that call is not missed.
            waitWithExpire.Expire(timeout);

            PrepareRewardedAd();
            yield return ChoreReturn.Control(waitWithExpire);

            // Free Input
            InputBlockModule.Allow(false);

            if (waitWithExpire.IsExpired == false)
            {
                yield return ChoreReturn.Return<RewardedAd.Loaded>(waitWithExpire.Message);
            }
            else
            {
                // Cancle by User?
                InputBlockModule.Block(I18N.GetText("desc_requestDelayed"), I18N.GetText("btn_cancel"),
                    InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

                ChoreSignalMessages<RewardedAd.Loaded, InputBlockModule.ButtonClicked> messageWait = WaitFor.Messages<RewardedAd.Loaded, InputBlockModule.ButtonClicked>();
                yield return ChoreReturn.Control(messageWait);

                // Free Input
                InputBlockModule.Allow(false);

                // When the cancel button was clicked, the cast yields null, which
                // LoadRewardedAdChore reports as LoadCanceled.
                yield return ChoreReturn.Return<RewardedAd.Loaded>(messageWait.Message as RewardedAd.Loaded);
            }
        }

        /// <summary>
        /// With silent set, a failure returns false with no event and no dialog, so ShowChore's
        /// first attempt can retry quietly.
        /// </summary>
        private IEnumerator<ChoreReturn<bool>> ShowRewardedAdChore(bool silent)
        {
            // Show
            ChoreReturnEnumerator<RewardedAd.Showed> tryShowRewardAdChore = ChoreReturn.Call<RewardedAd.Showed>(TryShowRewardedAdChore(5f));
            yield return ChoreReturn.Control(tryShowRewardAdChore);

            if (tryShowRewardAdChore.Value == null)
            {
                if (!silent)
                {
                    // A null result is treated as the show timing out, and the event's Desc is set
                    // to Timeout.
                    SendEvent("AdWatchFinished", "ShowFailed", showSw, "Timeout");
                    yield return ChoreReturn.Control(BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog));
                }
                yield return ChoreReturn.Return<bool>(false);
            }
            else if (tryShowRewardAdChore.Value.Success == false)
            {
                if (!silent)
                {
                    SendEvent("AdWatchFinished", "ShowFailed", showSw, tryShowRewardAdChore.Value.Message);
                    yield return ChoreReturn.Control(BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog));
                }
                yield return ChoreReturn.Return<bool>(false);
            }
            else
            {
                yield return ChoreReturn.Return<bool>(true);
            }
        }

        /// <summary>
        /// Gives the ad up to the timeout to report RewardedAd.Showed, with input blocked in the
        /// meantime.
        /// </summary>
        private IEnumerator<ChoreReturn<RewardedAd.Showed>> TryShowRewardedAdChore(float timeout)
        {
            // Block Input
            InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            // Try Show
            ChoreSignalMessage<RewardedAd.Showed> waitWithExpire = WaitFor.Message<RewardedAd.Showed>();
            waitWithExpire.Expire(timeout);

            // Show runs after the wait is registered, so the Showed message from this call can be
            // received.
            rewardedAd.Show();
            yield return ChoreReturn.Control(waitWithExpire);

            // Free Input
            InputBlockModule.Allow(false);

            yield return ChoreReturn.Return<RewardedAd.Showed>(waitWithExpire.Message);
        }

        // Private Methods
        IEnumerator EndChore(AdUnit ad, bool isEarnedReward)
        {
            // Ad Watch Dialog
            SendEvent("AdWatchFinished", isEarnedReward ? "Completed" : "CompletedWithCancel", showSw, ad.Kind.ToString());
            // Both end paths call WatchFinish: true here and false in CancelChore.
            ad.WatchFinish(true);
            NxAdsModule.TrackingEvent("AD_DAILY USERS", /*logToStringMode :*/ true);
            NxAdsModule.TrackingEvent("AD_DAILY COMPLETION");
            NxAdsModule.TrackingEvent("AD_USERS_UNIQ");

            AdReward adRewards = ad.Reward;
            // A unit with no reward is still reported to the sync module but finishes without the
            // reward dialog.
            if (adRewards == null)
            {
                syncModule.ReportAdWatching(GetTier(), ad.Kind);
                ProcessAdWatchFinished(ad, true);
                yield break;
            }

            // Tracking is turned off, keeping the balance from before ProcessReward changes it,
            // and is turned back on only after the dialog and fly animation end.
            SetTrackMode(ad, false);
            ProcessReward(ad);

            PrefabDialog adWatchDialog = PrefabDialog.Show("UI/AdRewardDialog", DialogOptions.ChildDialog);
            // The dialog's Other button appears only when this unit can be watched again right
            // away.
            UpdateDialogContents(adWatchDialog, adRewards, ad.IsAvailable());
            yield return adWatchDialog.WaitForOpening();

            // Raises the player status layer above dialogs while the reward dialog is up, and
            // lowers it again after it closes.
            new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = true }.Dispatch();

            // Wait Ad Close
            yield return adWatchDialog.WaitForInput();
            adWatchDialog.Hide();

            RectTransform iconTr;
            Chore itemFlyChore = null;
            // The icon path follows the reward kind; coin and any other kind use the coin group.
            switch (ad.Reward.Kind)
            {
                case AdRewardKind.Heart:
                    iconTr = adWatchDialog.Tr.FindChildByPath<RectTransform>("Content/RewardHeart/HeartIcon");
                    break;
                case AdRewardKind.BatteryPack:
                    iconTr = adWatchDialog.Tr.FindChildByPath<RectTransform>("Content/RewardBatteryPack/BatteryPackIcon");
                    break;
                case AdRewardKind.Coin:
                default:
                    iconTr = adWatchDialog.Tr.FindChildByPath<RectTransform>("Content/RewardCoin/CoinGroup");
                    break;
            }
            // The fly animation starts from the hidden dialog's icon, before Close, and runs on
            // the dialog canvas.
            if (iconTr != null)
            {
                itemFlyChore = Chore.Execute(
                    TownUtility.ItemFlyChore(new TownUtility.ItemFlyData
                    {
                        Type = TownUtility.GetItemFlyTypeFromName(iconTr.name),
                        Tr = iconTr,
                        CanvasTr = dialogCanvas.transform
                    }));
            }

            // Must be read before Close. Confirming with the Other button means the user chose to
            // watch this ad again.
            bool showCurrentAd = adWatchDialog.IsConfirmed && adWatchDialog.ConfirmType == DialogConfirmType.Other;
            adWatchDialog.Close();

            // Wait Ad Close
            yield return adWatchDialog.WaitForClose();

            new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.Dispatch();

            // Input stays blocked only while the fly animation is still running after the dialog
            // has closed.
            if (itemFlyChore != null && itemFlyChore.IsExecuting)
            {
                // 아이템 애니메이션 등장 시, 터치를 잠시 막습니다.
                InputBlockModule.Block(null);
                yield return WaitFor.Chore(itemFlyChore);
                InputBlockModule.Allow();
            }
            SetTrackMode(ad, true);

            if (showCurrentAd == true)
            {
                // 다시 광고보기가 활성화 될 경우, 다시 보기 컨텐츠를 활성화해줍니다.
                yield return Exit.AndContinue(ShowChore(ad));
            }

            SetTrackMode(ad, true);
            ProcessAdWatchFinished(ad, true);
        }

        IEnumerator CancelChore(AdUnit ad)
        {
            // Ad Cancel Dialog
            SendEvent("AdWatchFinished", "Canceled", showSw, ad.Kind.ToString());
            // A cancel does not start the failure cooldown; it only shows the canceled message and
            // reports failure.
            ad.WatchFinish(false);

            yield return BasicDialog.Wait(I18N.GetText("desc_canceledAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
            ProcessAdWatchFinished(ad, false);
        }

        private void AddAdUnit(AdUnit ad)
        {
            ad.Setup();
            ads.Add(ad.Kind, ad);
        }

        /// <summary>
        /// Only the status that matches the unit's reward kind is changed, and a missing status
        /// entity is skipped. Turning tracking off hands over the current coin count, heart state
        /// or battery pack count; turning it on passes 0 or the default state.
        /// </summary>
        private void SetTrackMode(AdUnit ad, bool isTrackMode)
        {
            CoinStatus coinStatus = EntitySystem.Get<CoinStatus>();
            HeartStatus heartStatus = EntitySystem.Get<HeartStatus>();
            BatteryPackStatus batteryPackStatus = EntitySystem.Get<BatteryPackStatus>();

            var atype = ad.Reward.Kind;
            if (atype == AdRewardKind.Coin && coinStatus != null)
            {
                coinStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.Coin);
            }
            if (atype == AdRewardKind.Heart && heartStatus != null)
            {
                heartStatus.SetTrackMode(isTrackMode, isTrackMode ? default(Heart.State) : Heart.CurrentState);
            }
            if (atype == AdRewardKind.BatteryPack && batteryPackStatus != null)
            {
                batteryPackStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : BatteryPack.CurrentCount);
            }
        }

        private void UpdateDialogContents(Dialog dialog, AdReward reward, bool visibleOtherButton)
        {
            RectTransform tr = dialog.Tr;

            bool isHeart = (reward.Kind == AdRewardKind.Heart);
            bool isCoin = (reward.Kind == AdRewardKind.Coin);
            bool isBatteryPack = (reward.Kind == AdRewardKind.BatteryPack);

            // The close and Other buttons are shown or hidden together, so without a repeat option
            // the OK button is the only way out.
            tr.FindChildByPath<RectTransform>("CloseButton").SetActive(visibleOtherButton);
            tr.FindChildByPath<RectTransform>("Content/RewardHeart").SetActive(isHeart);
            tr.FindChildByPath<RectTransform>("Content/RewardCoin").SetActive(isCoin);
            tr.FindChildByPath<RectTransform>("Content/RewardBatteryPack").SetActive(isBatteryPack);
            tr.FindChildByPath<RectTransform>("OtherButton").SetActive(visibleOtherButton);

            if (visibleOtherButton == true)
            {
                tr.FindChildByPath<RectTransform>("OtherButton/HeartIcon").SetActive(isHeart);
                tr.FindChildByPath<RectTransform>("OtherButton/CoinIcon").SetActive(isCoin);
                tr.FindChildByPath<RectTransform>("OtherButton/BatteryPackIcon").SetActive(isBatteryPack);
            }

            if (isHeart == true)
            {
                tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08");
                // Hearts and battery packs show their amount with an x prefix and coins show the
                // plain number: an amount of 3 reads "x3" or "3".
                tr.FindChildByPath<Text>("Content/RewardHeart/HeartNum/Text").SetText("x" + reward.Amount);
            }

            if (isCoin == true)
            {
                tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08");
                tr.FindChildByPath<Text>("Content/RewardCoin/CoinNum/Text").SetText(reward.Amount.ToString());
            }

            if (isBatteryPack == true)
            {
                tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08");
                tr.FindChildByPath<Text>("Content/RewardBatteryPack/BatteryPackNum/Text").SetText("x" + reward.Amount);
            }
        }

        /// <summary>
        /// 광고 보상 분기
        /// 각 광고에서 처리하는 것이 아니라 rewardType으로 분기해서 처리
        /// </summary>
        private void ProcessReward(AdUnit adUnit)
        {
            // The report is sent for every rewarded watch. Coin rewards get no local change here.
            syncModule.ReportAdWatching(GetTier(), adUnit.Kind);

            // 광고 보상금 만큼 재화 상태 복구
            if (adUnit.Reward.Kind == AdRewardKind.Heart)
            {
                // Adds one heart and passes the negated elapsed charge time; battery packs are
                // handled the same way below.
                Heart.Charge(1, -Heart.GetChargeElapsedTime(), false, false);
            }
            else if (adUnit.Reward.Kind == AdRewardKind.BatteryPack)
            {
                BatteryPack.Charge(1, -BatteryPack.GetChargeElapsedTime(), false, false);
            }
        }

        /// <summary>
        /// Every watch ending calls this, so the next ad is preloaded after success, failure or
        /// cancel alike.
        /// </summary>
        private void ProcessAdWatchFinished(AdUnit adUnit, bool result)
        {
            if (result)
            {
                // Only successful watches are counted in the user record.
                UserRecord.Increase(UserRecordType.WatchAdvertisement);
            }

            PrepareRewardedAd();
            watchFinishedMsg.AdKind = adUnit.Kind;
            watchFinishedMsg.Success = result;
            watchFinishedMsg.Dispatch();
        }

        /// <summary>
        /// 리워드 광고 ID 획득
        /// 유저 티어에 따라 광고 단위가 변경된다.
        /// </summary>
        private String GetRewardBasedVideoUnitId()
        {
            // Unit ids follow GetTier, and any tier outside 1 to 6 falls back to the tier 1 unit.
            var tier = GetTier();
            switch (tier)
            {
                case 1:
                default: return "<ADMOB_REWARDED_UNIT_ID_TIER_1>";
                case 2: return "<ADMOB_REWARDED_UNIT_ID_TIER_2>";
                case 3: return "<ADMOB_REWARDED_UNIT_ID_TIER_3>";
                case 4: return "<ADMOB_REWARDED_UNIT_ID_TIER_4>";
                case 5: return "<ADMOB_REWARDED_UNIT_ID_TIER_5>";
                case 6: return "<ADMOB_REWARDED_UNIT_ID_TIER_6>";
            }
        }

        private void SendEvent(string name, string result, Stopwatch stopwatch, string desc)
        {
            // The first event of a watch stops the stopwatch, so later events in the same watch
            // report the same elapsed time.
            if (stopwatch.IsRunning)
                stopwatch.Stop();

            // In the editor only the stopwatch is stopped; no analytics event is sent.
            if (Application.isEditor)
                return;

            // The reused event's parameters are overwritten by key, so values from the previous
            // event never carry over.
            eventCall.Name = name;
            eventCall.Params.AddOrUpdate("Npsn", toyModule.Npsn);
            eventCall.Params.AddOrUpdate("Country ", toyModule.Country.ToString());
            eventCall.Params.AddOrUpdate("Result", result);
            eventCall.Params.AddOrUpdate("ElapsedTime", stopwatch.Elapsed.TotalSeconds);
            eventCall.Params.AddOrUpdate("UnitId", rewardBasedVideo.UnitId);
            eventCall.Params.AddOrUpdate("Desc", desc);
            eventCall.Params.AddOrUpdate("InternetReachability", Application.internetReachability.ToString());
            eventCall.Params.AddOrUpdate("ServerState", serverModule.CurrentState.ToString());
            eventCall.Params.AddOrUpdate("TimeUtc", DateTime.UtcNow.ToString("u") + " (" + timeModule.UniversalTime.ToString("u") + ")");
            eventCall.Params.AddOrUpdate("Device", SystemInfo.deviceModel + " (" + SystemInfo.operatingSystem + ")");
      
            eventCall.Dispatch();
        }

        private string GetDisplayReasonFromMessage(RewardedAd.Loaded msg)
        {
            // 프리로드 광고 실패 이유
            if (msg.Message == "No fill" || msg.Message == "Failed to receive ad with error: Request Error: No ad to show.")
            {
                return I18N.GetText("desc_errorAd2");
            }

            Debug.LogError(msg.Message);
            return I18N.GetText("desc_errorAd");
        }

        /// <summary>
        /// Kinds not listed here, such as LevelContinue, CoinShop, BonusCostume, BonusTicket and
        /// DailyReward, ignore the failure cooldown.
        /// </summary>
        private bool IsUseFailCoolTime(AdUnit ad)
        {
            switch (ad.Kind)
            {
                case AdKind.MailBox:
                case AdKind.TodoList:
                case AdKind.BonusHeart:
                case AdKind.BonusMove:
                case AdKind.DoubleBonusReward:
                case AdKind.BonusBatteryPack:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}
