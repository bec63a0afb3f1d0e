/*
 * Opens the mailbox as a pooled prefab and fills the list from MailModule's cached mails at once,
 * then again when a fresh fetch returns, so the dialog shows immediately and updates later.
 * FillRows rebuilds every row from the cache each time. It is called after a fetch, a take or a
 * finished ad, but only while the dialog is open. Row clicks run a take request with input
 * blocked, remove the taken mails from the cache and apply the gains. Closing zooms out, despawns
 * the dialog, hides the canvas and then dispatches Closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MT
{
    /// <summary>
    /// The mailbox on UIRoot/CustomDialogCanvas: a ListViewMailbox of the mails of MailModule,
    /// fetched again as it opens. Its rows: the mailbox ad (MailBoxAdUnit) while it can be watched,
    /// one row for every heart mail and one for every heart request, with up to five senders, then
    /// a row per GM or system mail. Confirming a heart row takes its mails and adds their hearts;
    /// giving to a request row takes its mails and sends a heart back to each asker; a mail row
    /// takes its mail (then a sync brings the gains). The close button or the background closes it.
    /// </summary>
    public class MailBoxDialog : Module
    {
        public class Opening : MessageBase { }
        public class Closed : MessageBase { }

        /// <summary>
        /// Only this many sender icons are made per heart row, whatever the number of mails.
        /// </summary>
        const int MAX_SENDER_ICONS = 5;

        [Injection]
        private MailModule mailModule;
        [Injection]
        private AdModule adModule;
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        private RectTransform dialogTr;
        private ListViewMailbox listView;
        /// <summary>
        /// Holds the zoom animation; Close is ignored while it runs, so closing can't begin
        /// mid-open or start twice.
        /// </summary>
        private Chore chore;
        [Managed]
        private Chore fetchChore;

        public bool IsActive()
        {
            return dialogTr != null;
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
            // Destroyed outright here instead of being returned to the pool.
            if (dialogTr != null)
                Object.Destroy(dialogTr.gameObject);
            dialogTr = null;
        }

        public void Open()
        {
            if (IsActive())
                return;
            canvasTr.SetActive(true);
            dialogTr = PrefabPool.Spawn("UI/MailBoxDialog", canvasTr, "MailBoxDialog").transform.RectTransform();
            listView = dialogTr.FindChildByPath<ListViewMailbox>("MailList");
            FillRows();
            new Opening().Dispatch();
            SoundModule.PlaySound("PopupOpen");
            chore = Chore.Execute(DialogAnimation.ZoomIn(dialogTr, backgroundCg, true));
            // Any earlier fetch is stopped first, so only the latest fetch can write the mail
            // list.
            Smart.Cleanup(ref fetchChore);
            fetchChore = Chore.Execute(Fetch());
        }

        private IEnumerator Fetch()
        {
            var fetch = new FetchMailsReq();
            yield return WaitFor.Reply(fetch);
            // A failed fetch keeps the cached mails; rows are refilled only if the dialog is still
            // open.
            if (fetch.Success && fetch.Mails != null)
                mailModule.Mails = fetch.Mails;
            if (IsActive())
                FillRows();
        }

        private void FillRows()
        {
            var rows = new List<ListViewMailboxDescription>();
            if (adModule.IsAvailable(AdKind.MailBox))
                rows.Add(new ListViewMailboxDescription { IsAdItem = true });
            foreach (var type in new[] { MailType.Heart, MailType.HeartAsking })
            {
                // Heart mails and heart requests each collapse into a single row carrying all
                // their ids and senders, in matching order; the first mail's sender names the row.
                // For three heart mails, the row holds three ids and three sender ids.
                var mails = mailModule.Mails.FindAll(m => m.Type == type);
                if (mails.Count == 0)
                    continue;
                rows.Add(new ListViewMailboxDescription
                {
                    MailType = type,
                    SenderName = mails[0].SenderDisplayName,
                    MailIds = mails.Select(m => m.Id).ToList(),
                    SenderIds = mails.Select(m => m.SenderId).ToList(),
                    Sprites = mails.Take(MAX_SENDER_ICONS).Select(m => Resources.Load<Sprite>("UI/Icons/facebook_anonymous")).ToList(),
                });
            }
            foreach (var mail in mailModule.Mails.FindAll(m => m.Type == MailType.GMMail || m.Type == MailType.SystemMail))
            {
                // Only the first attachment is shown; a time-limited item shows its minutes
                // instead of its count.
                var item = mail.Attachments.Count > 0 ? mail.Attachments[0] : null;
                rows.Add(new ListViewMailboxDescription
                {
                    MailType = mail.Type,
                    Mail = mail,
                    SenderName = mail.Title,
                    Text = mail.Content,
                    TimeLeftText = mail.IsExpirable ? I18N.GetLocalizedTimeSpanShort(mail.ExpiredAtUtc - TimeModule.UtcNow()) : string.Empty,
                    ItemType = item != null ? item.Type : ServerItemType.None,
                    ItemCount = item != null ? (ServerItemTypeUtil.IsTimeLimited(item.Type) ? item.Minute : item.Count) : 0,
                    Icon = item != null ? Resources.Load<Sprite>("UI/Icons/" + item.Type) : null,
                    MailIds = new List<long> { mail.Id },
                });
            }
            // Views are reused: buttons disabled while a row was taken come back before SetData.
            foreach (var view in listView.Container.GetComponentsInChildren<ListViewMailboxComponent>(true))
            {
                // The list's default item keeps its name; every other view is reset to "Row"
                // before the renaming below.
                view.name = view == listView.DefaultItem ? view.name : "Row";
                view.EnableButton(true);
            }
            listView.DataSource.Clear();
            foreach (var row in rows)
                listView.DataSource.Add(row);
            // Rows are named by what they show, so that each can be found by its path.
            for (int i = 0; i < rows.Count; i++)
                listView.GetItemComponent(i).name = rows[i].IsAdItem ? "Ad" : rows[i].Mail != null ? "Mail" + rows[i].Mail.Id : rows[i].MailType.ToString();
            // The Empty panel shows only when no row was built, not even the ad.
            dialogTr.FindChildByPath<RectTransform>("Empty").SetActive(rows.Count == 0);
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler_Row(InputAssistant.Clicked msg)
        {
            // Only a click on a confirm or delete button of a row directly inside the list
            // container goes on; clicks elsewhere end here.
            var row = IsActive() && msg.GameObject != null ? msg.GameObject.GetComponentInParent<ListViewMailboxComponent>() : null;
            if (row == null || row.transform.parent != listView.Container
                || !(row.ConfirmButtons.Exists(b => b.gameObject == msg.GameObject) || row.DeleteMailButton.gameObject == msg.GameObject))
                yield break;
            SoundModule.PlaySound("ButtonClick");
            // The ad row shows the mailbox ad and takes no mail; WatchFinished later refills the
            // rows.
            if (row.SelectedPanel == row.AdLayout)
            {
                row.ClearAdTutorial();
                adModule.Show(AdKind.MailBox);
                yield break;
            }

            // Ids are copied before the waits, because FillRows can rebind this view to another
            // row while the request is pending.
            var mailIds = row.MailIds.ToList();
            var senderIds = row.SenderIds.ToList();
            var type = row.MailType;
            // The row's buttons and all input stay blocked until Allow below, which runs whether
            // or not the take succeeded.
            row.EnableButton(false);
            InputBlockModule.Block();
            var take = new TakeMailsReq { MailIds = mailIds };
            yield return WaitFor.Reply(take);
            if (take.Success)
            {
                // Every mail the server reported on is dropped from the cache, whatever its
                // result.
                mailModule.Mails.RemoveAll(m => take.TakenResults.ContainsKey(m.Id));
                if (type == MailType.HeartAsking)
                {
                    // Sender i belongs to mail i, since FillRows built both lists from the same
                    // mails. Only senders whose mail came back Ok get a heart, and each gets only
                    // one. Requests 7, 8 and 9 from A, B and A, all Ok, send hearts to A and B.
                    var askers = senderIds.Where((id, i) => take.TakenResults[mailIds[i]] == MailTakenResult.Ok).Distinct().ToList();
                    if (askers.Count > 0)
                        yield return WaitFor.Reply(new SendHeartMailsReq { ReceiverIds = askers });
                }
                TakeGained(take.GainedItems);
                // Only GM and system mails need a sync; hearts are applied locally by TakeGained.
                if (type != MailType.Heart && type != MailType.HeartAsking)
                    yield return WaitFor.Reply(new SyncReqV3());
            }
            InputBlockModule.Allow();
            if (IsActive())
                FillRows();
        }

        /// <summary>
        /// Hearts and timed items are the client's own; the server counts the rest.
        /// </summary>
        private static void TakeGained(List<ServerItem> items)
        {
            // Heart items are summed into one charge: gains of 1 and 3 hearts charge 4.
            int hearts = items.Where(i => i.Type == ServerItemType.Heart).Sum(i => i.Count);
            if (hearts > 0)
                Heart.Charge(hearts, -Heart.GetChargeElapsedTime());
            // Time-limited items go straight into the client inventory.
            foreach (var item in items.Where(i => ServerItemTypeUtil.IsTimeLimited(i.Type)))
                SyncResources.Inventory.Client.Add(item);
        }

        [Handler]
        private void Handler(AdModule.WatchFinished msg)
        {
            // Rebuilding keeps or drops the ad row according to what AdModule now reports.
            if (IsActive() && msg.AdKind == AdKind.MailBox)
                FillRows();
        }

        [Handler("MailBoxDialog/CloseButton")]
        private void Handler_Close(InputAssistant.Clicked msg)
        {
            Close();
        }

        [Handler("CustomDialogCanvas/Background")]
        private void Handler_Background(InputAssistant.Clicked msg)
        {
            Close();
        }

        [Handler]
        private void Handler(BackKeyModule.CloseCostumDialogCall msg)
        {
            Close();
        }

        private void Close()
        {
            // Ignored when the dialog is already closed, or while the open or close animation
            // runs.
            if (!IsActive() || (chore != null && chore.IsExecuting))
                return;
            SoundModule.PlaySound("PopupClose");
            chore = Chore.Execute(CloseChore());
        }

        private IEnumerator CloseChore()
        {
            yield return DialogAnimation.ZoomOut(dialogTr, backgroundCg, true);
            // The prefab goes back to the pool only after the zoom-out finishes, and Closed is
            // dispatched last.
            PrefabPool.Despawn(dialogTr.gameObject);
            dialogTr = null;
            canvasTr.SetActive(false);
            new Closed().Dispatch();
        }
    }
}
