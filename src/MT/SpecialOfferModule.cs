/*
 * Runs two parallel in-app offer slots, a special offer and a limited offer, which both take their
 * rows from the same server-supplied list. When the shop item list arrives, the rows are copied
 * and each row's client argument string is parsed into SpecialOfferArgs keyed by id. Any stored
 * current offer that is missing from the new list is then ended. Open requests first try to start
 * a new offer, writing its id, start time and duration to BasicStorage and broadcasting a Begin
 * message, then auto-pop the offer dialog behind a 22-hour cooldown per slot. Purchase or expiry
 * messages clear the stored id and broadcast an End message, and all offer times go through Now
 * and UtcNow, which add a persisted developer time offset.
 */
using MT.Model;
using MT.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
    public partial class SpecialOfferModule : Module
    {
        /// <summary>
        /// Rows of the latest shop item list. This is null until the first ShopItemListUpdated
        /// arrives and is replaced with a fresh clone on each update. Both offer slots look up
        /// their current row here by id.
        /// </summary>
        public List<SpecialOfferRow> SpecialOffers;

        [Injection]
        private DialogModule dialogModule;

        /// <summary>
        /// Checked by the waiting chores: while this canvas is active, the offer dialog is held
        /// back.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform customDialogCanvasRt;

        /// <summary>
        /// Parsed arguments for every row in SpecialOffers, keyed by row Id and rebuilt together
        /// with the list. Begin messages index it directly, so any offer id that gets started must
        /// have an entry here.
        /// </summary>
        public Dictionary<string, SpecialOfferArgs> SpecialOfferArgsDic = new Dictionary<string, SpecialOfferArgs>();

        #region Messages
        /// <summary>
        /// Broadcast when an offer is written into the special slot, carrying the chosen id and its
        /// parsed arguments.
        /// </summary>
        public class SpecialOfferBegin : MessageBase
        {
            public string OfferId;
            public SpecialOfferArgs Args;
        }

        public class SpecialOfferEnd : MessageBase
        {
        }

        /// <summary>
        /// Broadcast when an offer is written into the limited slot, carrying the chosen id and its
        /// parsed arguments.
        /// </summary>
        public class LimitedOfferBegin : MessageBase
        {
            public string OfferId;
            public SpecialOfferArgs Args;
        }

        public class LimitedOfferEnd : MessageBase
        {
        }

        /// <summary>
        /// Each of these four messages ends its slot through FinishSpecialOffer or
        /// FinishLimitedOffer; purchase and expiry are handled the same way.
        /// </summary>
        public class SpecialOfferPurchased : MessageBase
        {
        }

        public class SpecialOfferExpired : MessageBase
        {
        }

        public class LimitedOfferPurchased : MessageBase
        {
        }

        public class LimitedOfferExpired : MessageBase
        {
        }

        /// <summary>
        /// Refreshes the special slot and may auto-pop its dialog. With UpdateOnly set, only the
        /// refresh happens and the handler never sets Success.
        /// </summary>
        public class OpenSpecialOfferReq : SuccessRequestBase
        {
            public bool UpdateOnly;
        }

        public class OpenLimitedOfferReq : SuccessRequestBase
        {
            public bool UpdateOnly;
        }

        /// <summary>
        /// Opens the dialog right away without the 22-hour auto-pop cooldown, but the dialog still
        /// requires the offer to be on sale.
        /// </summary>
        public class OpenSpecialOffer : MessageBase
        {
        }

        public class OpenLimitedOffer : MessageBase
        {
        }
        #endregion

        /// <summary>
        /// Start plus duration, as stored by ApplySpecialOfferToStorage; for example, a start of
        /// 12:00 with a 6-hour duration ends at 18:00.
        /// </summary>
        public DateTime SpecialOfferEndTime
        {
            get { return BasicStorage.LastSpecialOfferTime.Add(BasicStorage.LastSpecialOfferDuration); }
        }

        /// <summary>
        /// On sale only while the clock is before the end time and the stored id still matches a
        /// row in the current list.
        /// </summary>
        public bool IsSpecialOfferOnSale
        {
            get { return Now() < SpecialOfferEndTime && GetSpecialOfferItem() != null; }
        }

        public DateTime LimitedOfferEndTime
        {
            get { return BasicStorage.LastLimitedOfferTime.Add(BasicStorage.LastLimitedOfferDuration); }
        }

        public bool IsLimitedOfferOnSale
        {
            get { return Now() < LimitedOfferEndTime && GetLimitedOfferItem() != null; }
        }

        /// <summary>
        /// Persisted pipe-joined list of every offer id applied to either slot since the last
        /// clear. shownOffers below is its in-memory copy, so ids must not contain '|'.
        /// </summary>
        private string ShownOffers
        {
            get { return StashStorage.GetString("SHOWN_SPECIAL_OFFERS", string.Empty); }
            set { StashStorage.SetString("SHOWN_SPECIAL_OFFERS", value); }
        }

        private const string BEGINNER_PACKAGE = "so0035";
        private const string EXPERT_PACKAGE = "so0036";
        private const string PACKAGE_90 = "so0025";

        /// <summary>
        /// Holds whichever dev-triggered chore was started last: first the waiting chore, then the
        /// dialog chore it launches.
        /// </summary>
        [Managed]
        private Chore dialogOpenChore;

        /// <summary>
        /// Mirror of ShownOffers, loaded by UpdateShownOffer and kept in step by AddShownOffer and
        /// ClearShownOffer.
        /// </summary>
        private List<string> shownOffers = new List<string>();
        private List<string> tempList = new List<string>();

        public override void OnRegistered()
        {
            // Loads the shown-offer list before any offer is applied. AddShownOffer rewrites the
            // whole stored string from this list, so without the load it would overwrite the
            // persisted entries.
            UpdateShownOffer();
        }

        public override void OnUnregistering()
        {
            shownOffers.Clear();
            tempList.Clear();
        }

        [Handler]
        private void Handler(SyncReportModule.ShopItemListUpdated msg)
        {
            if (SpecialOffers != null)
            {
                SpecialOffers.Clear();
                SpecialOffers = null;
            }

            SpecialOffers = msg.SpecialOffers.Clone();

            // Arguments are rebuilt from scratch to match the new list; Dictionary.Add throws if
            // two rows share an Id.
            SpecialOfferArgsDic.Clear();
            foreach (var offer in SpecialOffers)
            {
                var args = new SpecialOfferArgs(offer.ArgsForClient);
                SpecialOfferArgsDic.Add(offer.Id, args);
            }

            // Runs after both collections are rebuilt, because it looks up the stored ids in the
            // new list.
            VerifyCurrentOffers();
        }

        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Handler(OpenSpecialOfferReq req)
        {
            // Starting a new offer comes first, so a freshly applied offer can pop in this same
            // request. ApplySpecialOfferToStorage backdates the auto-pop date by a day, which
            // already opens the 22-hour gate.
            UpdateSpecialOffer();

            if (IsSpecialOfferOnSale && !req.UpdateOnly)
            {
                // Cooldown check: with a last pop at 10:00, the next auto-pop is allowed only
                // after 08:00 the following day.
                if (BasicStorage.LastAutoPopSpecialOfferDate.AddHours(22) < Now())
                {
                    req.Success = true;
                    // The cooldown is recorded and saved before waiting on the dialog sequence.
                    BasicStorage.LastAutoPopSpecialOfferDate = Now();
                    StorageModule.Save<BasicStorage>();
                    yield return OpenSpecialOfferDialog();
                }
            }

            // Reached on every path, including when no dialog was shown.
            req.Reply();
        }

        [RequestHandler(ChoreScheme.Single)]
        private IEnumerator Handler(OpenLimitedOfferReq req)
        {
            // Same flow as the special request, against the limited slot and its own cooldown
            // date.
            UpdateLimitedOffer();

            if (IsLimitedOfferOnSale && !req.UpdateOnly)
            {
                if (BasicStorage.LastAutoPopLimitedOfferDate.AddHours(22) < Now())
                {
                    req.Success = true;
                    BasicStorage.LastAutoPopLimitedOfferDate = Now();
                    StorageModule.Save<BasicStorage>();
                    yield return OpenLimitedOfferDialog();
                }
            }

            req.Reply();
        }

        [Handler]
        private void Handler(OpenSpecialOffer msg)
        {
            // Runs the dialog as a separate chore, so the message handler returns at once.
            Chore.Execute(OpenSpecialOfferDialog);
        }

        [Handler]
        private void Handler(OpenLimitedOffer msg)
        {
            Chore.Execute(OpenLimitedOfferDialog);
        }

        [Handler]
        private void Handler(SpecialOfferPurchased msg)
        {
            FinishSpecialOffer();
        }

        [Handler]
        private void Handler(SpecialOfferExpired msg)
        {
            FinishSpecialOffer();
        }

        [Handler]
        private void Handler(LimitedOfferPurchased msg)
        {
            FinishLimitedOffer();
        }

        [Handler]
        private void Handler(LimitedOfferExpired msg)
        {
            FinishLimitedOffer();
        }

        [Handler]
        private void Handler(ServerModule.Opened msg)
        {
            // Reloads the shown-offer list each time the server connection opens.
            UpdateShownOffer();
        }

        /// <summary>
        /// Clears only the stored id, leaving start time and duration as they were, then saves and
        /// broadcasts SpecialOfferEnd.
        /// </summary>
        public void FinishSpecialOffer()
        {
            BasicStorage.LastSpecialOfferId = string.Empty;
            StorageModule.Save<BasicStorage>();
            new SpecialOfferEnd().Dispatch();
        }

        public void FinishLimitedOffer()
        {
            BasicStorage.LastLimitedOfferId = string.Empty;
            StorageModule.Save<BasicStorage>();
            new LimitedOfferEnd().Dispatch();
        }

        /// <summary>
        /// True when either slot holds an offer whose 22-hour auto-pop cooldown has passed, or when
        /// a new limited or special offer could be started now. The limited search finds nothing
        /// while a limited offer is on sale.
        /// </summary>
        public bool IsAnyOfferReady()
        {
            if ((GetCurrentSpecialOfferId().IsNullOrEmpty() == false
                && BasicStorage.LastAutoPopSpecialOfferDate.AddHours(22) < Now())
                || (GetCurrentLimitedOfferId().IsNullOrEmpty() == false
                && BasicStorage.LastAutoPopLimitedOfferDate.AddHours(22) < Now()))
            {
                return true;
            }

            string offerId;
            TimeSpan duration;

            FindLimitedOfferItem(out offerId, out duration);
            if (offerId != null)
            {
                return true;
            }

            FindSpecialOfferItem(out offerId, out duration);
            if (offerId != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search by Id; returns null when no list has arrived yet or no row matches.
        /// </summary>
        public SpecialOfferRow FindSpecialOfferById(string id)
        {
            if (SpecialOffers == null)
            {
                return null;
            }

            foreach (var row in SpecialOffers)
            {
                if (row.Id == id)
                {
                    return row;
                }
            }

            return null;
        }

        public SpecialOfferArgs FindSpecialOfferArgsById(string id)
        {
            if (SpecialOfferArgsDic == null)
            {
                return null;
            }

            if (SpecialOfferArgsDic.ContainsKey(id))
            {
                return SpecialOfferArgsDic[id];
            }

            return null;
        }

        /// <summary>
        /// An offer counts as fully bought when each of its non-empty product ids is in the bought
        /// list. An unknown id and a row with all three ids empty both count as finished. For
        /// example, ProductId1 bought and ProductId2 and ProductId3 empty gives true; ProductId3
        /// set but unbought gives false.
        /// </summary>
        public bool IsPurchaseFinishedOffer(string id)
        {
            var row = FindSpecialOfferById(id);
            if (row == null)
            {
                return true;
            }

            bool ret = row.ProductId1.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(row.ProductId1);
            ret = ret && (row.ProductId2.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(row.ProductId2));
            ret = ret && (row.ProductId3.IsNullOrEmpty() || SyncResources.InAppPayInfo.BoughtIds.Contains(row.ProductId3));

            return ret;
        }

        /// <summary>
        /// Empty once the end time has passed.
        /// </summary>
        public string GetSpecialOfferRemainTimeText()
        {
            if (SpecialOfferEndTime < Now())
            {
                return string.Empty;
            }

            var remain = SpecialOfferEndTime - Now();
            // A remaining time over 30 days, or one that turned negative between the two clock
            // reads, is shown as zero.
            if (remain.Ticks < 0 || 30 < remain.TotalDays)
            {
                remain = TimeSpan.Zero;
            }

            return I18N.GetLocalizedTimeSpan(remain);
        }

        /// <summary>
        /// Unlike the special variant, no 30-day clamp is applied here.
        /// </summary>
        public string GetLimitedOfferRemainTimeText()
        {
            if (LimitedOfferEndTime < Now())
            {
                return string.Empty;
            }

            var remain = LimitedOfferEndTime - Now();
            return I18N.GetLocalizedTimeSpan(remain);
        }

        public string GetCurrentSpecialOfferId()
        {
            return BasicStorage.LastSpecialOfferId;
        }

        public string GetCurrentLimitedOfferId()
        {
            return BasicStorage.LastLimitedOfferId;
        }

        /// <summary>
        /// Null when no offer is current or its id has no parsed arguments in the latest list.
        /// </summary>
        public SpecialOfferArgs GetCurrentSpecialOfferArgs()
        {
            var id = BasicStorage.LastSpecialOfferId;
            if (id.IsNullOrEmpty())
            {
                return null;
            }

            if (!SpecialOfferArgsDic.ContainsKey(id))
            {
                return null;
            }

            return SpecialOfferArgsDic[id];
        }

        public SpecialOfferArgs GetCurrentLimitedOfferArgs()
        {
            var id = BasicStorage.LastLimitedOfferId;
            if (id.IsNullOrEmpty())
            {
                return null;
            }

            if (!SpecialOfferArgsDic.ContainsKey(id))
            {
                return null;
            }

            return SpecialOfferArgsDic[id];
        }

        /// <summary>
        /// Builds the costume preview for a pay item. Costume keys are grouped per character, and
        /// one or two resulting characters are placed facing each other. Returns null when the pay
        /// item is unknown or lists no costumes.
        /// </summary>
        public Dialog ShowCostumeView(string pid)
        {
            var billingModule = GameSystem.FindModule<BillingModule>();

            var payItemRow = billingModule.FindPayItemById(pid);
            if (payItemRow == null)
            {
                return null;
            }

            var payItemArgs = billingModule.FindPayItemArgsById(pid);

            var costumeInfoList = new List<UICharacterInfo>();
            // Empty entries are dropped, so a string of separators alone yields zero tokens and
            // returns null.
            var tokens = payItemRow.Costumes.Split(Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                return null;
            }

            foreach (var token in tokens)
            {
                var trimedToken = token.Trim();
                var costumeItem = CostumeItem.FromUniqueKey(trimedToken);
                bool isExist = false;

                // Adds the costume to the existing entry for its character. An entry is created
                // only when none matches, so at most one entry matches here.
                for (int i = 0; i < costumeInfoList.Count; i++)
                {
                    var costumeInfo = costumeInfoList[i];
                    if (costumeInfo.CharacterId == costumeItem.CharacterId)
                    {
                        isExist = true;
                        costumeInfo.Costumes.Add(costumeItem);
                    }
                }

                if (isExist == false)
                {
                    var costumeInfo = new UICharacterInfo();
                    costumeInfo.CharacterId = costumeItem.CharacterId;
                    costumeInfo.Costumes.Add(costumeItem);
                    costumeInfoList.Add(costumeInfo);
                }
            }

            // A single character with a ViewClone setting gets a clone inserted in front, turning
            // one entry into two so the pair layout below applies.
            if (costumeInfoList.Count == 1 && !payItemArgs.ViewClone.IsNullOrEmpty())
            {
                UICharacterInfo cloneInfo = costumeInfoList[0].MakeClone(payItemArgs.ViewClone);
                costumeInfoList.Insert(0, cloneInfo);
            }

            // With two entries the first faces right and the second left; a single entry faces
            // left; three or more keep their default direction.
            if (costumeInfoList.Count == 2)
            {
                costumeInfoList[0].Direction = UICharacterDirection.Right;
                costumeInfoList[1].Direction = UICharacterDirection.Left;
            }
            else if (costumeInfoList.Count == 1)
            {
                costumeInfoList[0].Direction = UICharacterDirection.Left;
            }

            var dialog = CostumeViewDialog.Show(payItemArgs.DescTextKey, costumeInfoList, DialogOptions.AutoCloseChildDialog);

            return dialog;
        }

        /// <summary>
        /// Rechecks the sale state because the dialog may open well after it was scheduled, for
        /// example from a waiting chore. An offer that ended meanwhile opens nothing.
        /// </summary>
        private IEnumerator OpenSpecialOfferDialog()
        {
            if (!IsSpecialOfferOnSale)
            {
                yield break;
            }

            SpecialOfferRow offer = GetSpecialOfferItem();

            if (offer != null)
            {
                yield return DialogSequence.SpecialOffer(offer, DialogOptions.AutoCloseChildDialog);
            }
        }

        private IEnumerator OpenLimitedOfferDialog()
        {
            if (!IsLimitedOfferOnSale)
            {
                yield break;
            }

            SpecialOfferRow offer = GetLimitedOfferItem();

            if (offer != null)
            {
                yield return DialogSequence.SpecialOffer(offer, DialogOptions.AutoCloseChildDialog);
            }
        }

        /// <summary>
        /// Returns false and leaves the slot untouched when no candidate is found. Otherwise any
        /// offer still on sale is ended first, so listeners see SpecialOfferEnd before the
        /// SpecialOfferBegin for the replacement.
        /// </summary>
        bool UpdateSpecialOffer()
        {
            string offerId;
            TimeSpan duration;

            FindSpecialOfferItem(out offerId, out duration);

            if (offerId == null)
            {
                return false;
            }

            if (IsSpecialOfferOnSale)
            {
                FinishSpecialOffer();
            }

            // offerId must be a key of SpecialOfferArgsDic, or the indexer in the Begin message
            // below throws.
            ApplySpecialOfferToStorage(offerId, duration);

            new SpecialOfferBegin()
            {
                OfferId = offerId,
                Args = SpecialOfferArgsDic[offerId],
            }.Dispatch();

            return true;
        }

        /// <summary>
        /// Same steps as UpdateSpecialOffer, applied to the limited slot and its messages.
        /// </summary>
        bool UpdateLimitedOffer()
        {
            string offerId;
            TimeSpan duration;

            FindLimitedOfferItem(out offerId, out duration);

            if (offerId == null)
            {
                return false;
            }

            if (IsLimitedOfferOnSale)
            {
                FinishLimitedOffer();
            }

            ApplyLimitedOfferToStorage(offerId, duration);

            new LimitedOfferBegin()
            {
                OfferId = offerId,
                Args = SpecialOfferArgsDic[offerId],
            }.Dispatch();

            return true;
        }

        /// <summary>
        /// Matches the stored current id against the latest list; null before the first list or
        /// when the id is absent from it.
        /// </summary>
        SpecialOfferRow GetSpecialOfferItem()
        {
            if (SpecialOffers == null)
            {
                return null;
            }

            foreach (var row in SpecialOffers)
            {
                if (row.Id == BasicStorage.LastSpecialOfferId)
                {
                    return row;
                }
            }

            return null;
        }

        SpecialOfferRow GetLimitedOfferItem()
        {
            if (SpecialOffers == null)
            {
                return null;
            }

            foreach (var row in SpecialOffers)
            {
                if (row.Id == BasicStorage.LastLimitedOfferId)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the limited-offer candidate, finding nothing while a limited offer is on sale or
        /// before stage 10. Among offers with nonzero priority whose row window contains the
        /// current UTC time and that are not fully bought, the smallest priority wins. The duration
        /// is the time left until that row's End.
        /// </summary>
        void FindLimitedOfferItem(out string offerId, out TimeSpan duration)
        {
            offerId = null;
            duration = TimeSpan.Zero;

            if (IsLimitedOfferOnSale)
            {
                // 한정상품이 현재 있다면 겹치지 않는 상품이 없으므로 끝
                return;
            }

            if (SyncResources.StageNumber < 10)
            {
                return;
            }

            var now = UtcNow();
            int minPriority = int.MaxValue;

            foreach (var it in this.SpecialOfferArgsDic)
            {
                if (it.Value.Priority == 0)
                {
                    continue;
                }

                var row = FindSpecialOfferById(it.Key);
                // minPriority only drops when a row qualifies, so an out-of-window offer with a
                // smaller priority does not block a valid one. On equal priorities the first one
                // enumerated stays, since the comparison is strict.
                if (it.Value.Priority < minPriority)
                {
                    if (row.Begin <= now && now < row.End && !IsPurchaseFinishedOffer(it.Key))
                    {
                        minPriority = it.Value.Priority;
                        offerId = it.Key;
                        // Example: with End at 20:00 UTC and now at 14:30 UTC, the offer runs 5.5
                        // hours.
                        duration = row.End - now;
                    }
                }
            }
        }

        #region Dev command.

        /// <summary>
        /// Like UpdateSpecialOffer but without ending the current offer first; then waits until the
        /// town is idle before showing the dialog.
        /// </summary>
        [DevCommand("INAPP & TOY", "스페셜상품 받기시도")]
        void ForceUpdateSpecialOffer()
        {
            string offerId;
            TimeSpan duration;

            FindSpecialOfferItem(out offerId, out duration);

            if (offerId == null)
            {
                return;
            }

            ApplySpecialOfferToStorage(offerId, duration);

            new SpecialOfferBegin()
            {
                OfferId = offerId,
                Args = SpecialOfferArgsDic[offerId],
            }.Dispatch();

            dialogOpenChore = Chore.Execute(DialogOpenSpecialOfferWaitingChore);
        }

        [DevCommand("INAPP & TOY", "한정상품 받기시도")]
        void ForceUpdateLimitedOffer()
        {
            string offerId;
            TimeSpan duration;

            FindLimitedOfferItem(out offerId, out duration);

            if (offerId == null)
            {
                return;
            }

            ApplyLimitedOfferToStorage(offerId, duration);

            new LimitedOfferBegin()
            {
                OfferId = offerId,
                Args = SpecialOfferArgsDic[offerId],
            }.Dispatch();

            dialogOpenChore = Chore.Execute(DialogOpenLimitedOfferWaitingChore);
        }

        /// <summary>
        /// Starts the first row whose Id contains the typed text, regardless of its time window or
        /// purchase state. The duration is 6 hours below stage 100 and 3 hours from stage 100 on.
        /// </summary>
        [DevCommand("INAPP & TOY", "지정 스페셜상품")]
        IEnumerator ForceOpenSpecialOffer()
        {
            var dialog = InputDialog.Show("지정 스페셜상품"
                , "스페셜 오퍼 ID의 일부를 입력해주세요"
                , "확인", "취소"
                , DialogOptions.AutoClose);

            yield return dialog.WaitForClose();

            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
            {
                yield break;
            }

            string offerId = null;

            foreach (var row in SpecialOffers)
            {
                if (row.Id.Contains(dialog.Input))
                {
                    offerId = row.Id;
                    break;
                }
            }

            if (offerId.IsNullOrEmpty())
            {
                yield break;
            }

            var duration = TimeSpan.FromHours(SyncResources.StageNumber < 100 ? 6 : 3);

            var args = FindSpecialOfferArgsById(offerId);
            // A nonzero priority sends the offer to the limited slot, matching the filter in
            // FindLimitedOfferItem; priority 0 goes to the special slot.
            if (args.Priority != 0)
            {
                ApplyLimitedOfferToStorage(offerId, duration);

                new LimitedOfferBegin()
                {
                    OfferId = offerId,
                    Args = SpecialOfferArgsDic[offerId],
                }.Dispatch();

                dialogOpenChore = Chore.Execute(DialogOpenLimitedOfferWaitingChore);
            }
            else
            {
                ApplySpecialOfferToStorage(offerId, duration);

                new SpecialOfferBegin()
                {
                    OfferId = offerId,
                    Args = SpecialOfferArgsDic[offerId],
                }.Dispatch();

                dialogOpenChore = Chore.Execute(DialogOpenSpecialOfferWaitingChore);
            }
        }

        /// <summary>
        /// Moves every time stamp of the special slot a week back, so the slot reads as ended and
        /// the auto-pop cooldown as passed. It also clears the id and empties the shown-offer list.
        /// </summary>
        [DevCommand("INAPP & TOY", "스페셜상품 노출 초기화")]
        void ForceRemoveSpecialOffer()
        {
            BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
            BasicStorage.NextSpecialOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastSpecialOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastAutoPopSpecialOfferDate = this.Now().AddDays(-7);
            BasicStorage.LastSpecialOfferId = null;
            StorageModule.Save<BasicStorage>();
            ClearShownOffer();

            new SpecialOfferEnd().Dispatch();
        }

        /// <summary>
        /// Same reset for the limited slot, also emptying the shared shown-offer list.
        /// </summary>
        [DevCommand("INAPP & TOY", "한정상품 노출 초기화")]
        void ForceRemoveLimitedOffer()
        {
            BasicStorage.LastLimitedOfferDuration = TimeSpan.Zero;
            BasicStorage.NextLimitedOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastLimitedOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastAutoPopLimitedOfferDate = this.Now().AddDays(-7);
            BasicStorage.LastLimitedOfferId = null;
            StorageModule.Save<BasicStorage>();
            ClearShownOffer();

            new LimitedOfferEnd().Dispatch();
        }

        /// <summary>
        /// Same reset as ForceRemoveSpecialOffer, but the shown-offer list is kept.
        /// </summary>
        [DevCommand("INAPP & TOY", "스페셜상품 종료")]
        void ForceFinishSpecialOffer()
        {
            BasicStorage.LastSpecialOfferDuration = TimeSpan.Zero;
            BasicStorage.NextSpecialOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastSpecialOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastAutoPopSpecialOfferDate = this.Now().AddDays(-7);
            BasicStorage.LastSpecialOfferId = null;
            StorageModule.Save<BasicStorage>();

            new SpecialOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "한정상품 종료")]
        void ForceFinishLimitedOffer()
        {
            BasicStorage.LastLimitedOfferDuration = TimeSpan.Zero;
            BasicStorage.NextLimitedOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastLimitedOfferTime = this.Now().AddDays(-7);
            BasicStorage.LastAutoPopLimitedOfferDate = this.Now().AddDays(-7);
            BasicStorage.LastLimitedOfferId = null;
            StorageModule.Save<BasicStorage>();

            new LimitedOfferEnd().Dispatch();
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신 시간확인")]
        void OfferTimemachineNowForTest()
        {
            // Only positive offsets get a '+' prefix; negative minutes already format with '-' and
            // zero gets no sign. For example, an offset of -90 minutes shows as -90 followed by
            // the unit text.
            var adjustSign = 0 < BasicStorage.TimeAdjustForDev.TotalMinutes ? "+" : "";
            var adjustTime = (int)BasicStorage.TimeAdjustForDev.TotalMinutes;
            BasicDialog.Show(adjustSign + adjustTime + "분", Now().ToString(), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신")]
        IEnumerator OfferTimemachineChangeForTest()
        {
            var dialog = InputDialog.Show("결제상품 시간 변경",
                                          "+- 분단위",
                                          "확인",
                                          "취소",
                                          DialogOptions.AutoClose);

            yield return dialog.WaitForClose();

            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
            {
                yield break;
            }

            if (!dialog.Input.IsIntFormat())
            {
                yield break;
            }

            // The typed minutes are added to the existing offset rather than replacing it; for
            // example, entering 30 and then -10 leaves +20 minutes.
            BasicStorage.TimeAdjustForDev += new TimeSpan(0, dialog.Input.ToInt(), 0);
            StorageModule.SaveNow<BasicStorage>();

            var adjustSign = 0 < BasicStorage.TimeAdjustForDev.TotalMinutes ? "+" : "";
            var adjustTime = (int)BasicStorage.TimeAdjustForDev.TotalMinutes;
            BasicDialog.Show(adjustSign + adjustTime + "분", Now().ToString(), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
        }

        [DevCommand("INAPP & TOY", "결제상품 타임머신 초기화")]
        void OfferTimemachineResetForTest()
        {
            BasicStorage.TimeAdjustForDev = TimeSpan.Zero;
            StorageModule.SaveNow<BasicStorage>();
            BasicDialog.Show("+0 분", Now().ToString(), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
        }
        #endregion

        /// <summary>
        /// The developer offset shifts both clocks, so every offer window, end time and cooldown in
        /// this module moves with it.
        /// </summary>
        DateTime UtcNow()
        {
            return TimeModule.UtcNow() + BasicStorage.TimeAdjustForDev;
        }

        DateTime Now()
        {
            return TimeModule.Now() + BasicStorage.TimeAdjustForDev;
        }

        /// <summary>
        /// Records a new current special offer and adds its id to the shown list. The auto-pop date
        /// is set one day back so the 22-hour gate is already open: now minus 24 hours plus 22
        /// hours is 2 hours before now. NextSpecialOfferTime is set 3 days ahead.
        /// </summary>
        void ApplySpecialOfferToStorage(string offerId, TimeSpan duration)
        {
            var now = Now();
            BasicStorage.LastSpecialOfferDuration = duration;
            BasicStorage.LastSpecialOfferTime = now;
            BasicStorage.LastAutoPopSpecialOfferDate = now.AddDays(-1);
            BasicStorage.LastSpecialOfferId = offerId;
            BasicStorage.NextSpecialOfferTime = now.AddDays(3);

            StorageModule.Save<BasicStorage>();

            this.AddShownOffer(offerId);
        }

        /// <summary>
        /// Same bookkeeping as ApplySpecialOfferToStorage, using the limited-slot fields.
        /// </summary>
        void ApplyLimitedOfferToStorage(string offerId, TimeSpan duration)
        {
            var now = Now();
            BasicStorage.LastLimitedOfferDuration = duration;
            BasicStorage.LastLimitedOfferTime = now;
            BasicStorage.LastAutoPopLimitedOfferDate = now.AddDays(-1);
            BasicStorage.LastLimitedOfferId = offerId;
            BasicStorage.NextLimitedOfferTime = now.AddDays(3);

            StorageModule.Save<BasicStorage>();

            this.AddShownOffer(offerId);
        }

        /// <summary>
        /// Ends any slot whose stored id is set but no longer appears in the newly received list,
        /// so a removed offer does not stay current.
        /// </summary>
        void VerifyCurrentOffers()
        {
            if (BasicStorage.LastSpecialOfferId.IsNullOrEmpty() == false
                && GetSpecialOfferItem() == null)
            {
                FinishSpecialOffer();
            }

            if (BasicStorage.LastLimitedOfferId.IsNullOrEmpty() == false
                && GetLimitedOfferItem() == null)
            {
                FinishLimitedOffer();
            }
        }

        /// <summary>
        /// Polls once per game second until all of these hold: the player is in town, no tutorial
        /// runs, the popup sequence has ended, no cutscene plays, the dialog queue is empty and the
        /// custom dialog canvas is hidden. It then starts the dialog chore and stops polling. A
        /// missing tutorial, popup or cutscene module keeps it waiting.
        /// </summary>
        IEnumerator DialogOpenSpecialOfferWaitingChore()
        {
            while (true)
            {
                yield return WaitFor.GameSeconds(1);

                var tutorialModule = GameSystem.FindModule<TownTutorial>();
                var cutsceneModule = GameSystem.FindModule<TownCutscene>();
                var popupSequenceModule = GameSystem.FindModule<TownPopupSequenceModule>();
                var appStateModule = GameSystem.FindModule<AppStateModule>();
                if (appStateModule.CurrentState == AppStateModule.State.Town
                    && tutorialModule != null && tutorialModule.CurrentKind == TownTutorial.Kind.None
                    && popupSequenceModule != null && popupSequenceModule.Current == TownPopupSequenceModule.Sequence.End
                    && cutsceneModule != null && !cutsceneModule.IsOnPlaying()
                    && dialogModule.GetQueueLength() == 0 && !customDialogCanvasRt.GetActiveSelf())
                {
                    dialogOpenChore = Chore.Execute(OpenSpecialOfferDialog);
                    break;
                }
            }
        }

        /// <summary>
        /// Same wait as above, ending in the limited-offer dialog.
        /// </summary>
        IEnumerator DialogOpenLimitedOfferWaitingChore()
        {
            while (true)
            {
                yield return WaitFor.GameSeconds(1);

                var tutorialModule = GameSystem.FindModule<TownTutorial>();
                var cutsceneModule = GameSystem.FindModule<TownCutscene>();
                var popupSequenceModule = GameSystem.FindModule<TownPopupSequenceModule>();
                var appStateModule = GameSystem.FindModule<AppStateModule>();
                if (appStateModule.CurrentState == AppStateModule.State.Town
                    && tutorialModule != null && tutorialModule.CurrentKind == TownTutorial.Kind.None
                    && popupSequenceModule != null && popupSequenceModule.Current == TownPopupSequenceModule.Sequence.End
                    && cutsceneModule != null && !cutsceneModule.IsOnPlaying()
                    && dialogModule.GetQueueLength() == 0 && !customDialogCanvasRt.GetActiveSelf())
                {
                    dialogOpenChore = Chore.Execute(OpenLimitedOfferDialog);
                    break;
                }
            }
        }

        /// <summary>
        /// Splitting an empty string yields one empty token, which is skipped, so an empty stash
        /// gives an empty list.
        /// </summary>
        void UpdateShownOffer()
        {
            shownOffers.Clear();
            foreach (var it in ShownOffers.Split('|'))
            {
                if (it.IsNullOrEmpty() == false)
                {
                    shownOffers.Add(it);
                }
            }
        }

        bool IsShownOffer(string offerId)
        {
            return shownOffers.Contains(offerId);
        }

        /// <summary>
        /// Ignores empty ids and ones already present. Otherwise it appends the id and rewrites the
        /// whole stashed string from the in-memory list.
        /// </summary>
        void AddShownOffer(string offerId)
        {
            if (offerId.IsNullOrEmpty())
            {
                return;
            }

            if (!shownOffers.Contains(offerId))
            {
                shownOffers.Add(offerId);
                this.ShownOffers = string.Join("|", shownOffers.ToArray());
            }
        }

        void ClearShownOffer()
        {
            this.ShownOffers = string.Empty;
            shownOffers.Clear();
        }

        /// <summary>
        /// Client options of one offer row, parsed from its ArgsForClient key-value line, with
        /// defaults when a key is missing. A nonzero Priority makes the row a limited-offer
        /// candidate.
        /// </summary>
        public class SpecialOfferArgs
        {
            public int Priority;
            public string Type;
            public bool To60;
            public bool After60;
            public List<int> LocalPushTimes = new List<int>();
            public int RemainTime;
            public bool ShowOnce;
            public string PackageName;

            public SpecialOfferArgs(string args)
            {
                var keyValueLine = new KeyValueLine(args);

                this.Priority = keyValueLine.GetInt("priority", 0);
                this.Type = keyValueLine.GetString("type", string.Empty);
                this.To60 = keyValueLine.GetBool("to60", false);
                this.After60 = keyValueLine.GetBool("after60", false);
                this.RemainTime = keyValueLine.GetInt("remainTime", 0);
                this.LocalPushTimes.Clear();

                // The localPush value is '|'-separated, and each token is converted with ToInt.
                var raw = keyValueLine.GetString("localPush", string.Empty);
                var tokens = raw.Split('|');
                foreach (var time in tokens)
                {
                    LocalPushTimes.Add(time.ToInt());
                }
                this.ShowOnce = keyValueLine.GetBool("showOnce", false);
                this.PackageName = keyValueLine.GetString("packageName", string.Empty);
            }
        }
    }
}
