using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The mailbox on UIRoot/CustomDialogCanvas: a row per mail of MailModule; a row's receive
    /// button takes that mail from the server (then a sync brings the gains), and the close
    /// button or the background closes the box.
    /// </summary>
    public class MailBoxDialog : Module
    {
        public class Opening : MessageBase { }
        public class Closed : MessageBase { }

        [Injection]
        private MailModule mailModule;
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        private RectTransform dialogTr;
        private RectTransform contentTr;
        private RectTransform itemTemplate;
        private readonly List<Mail> shown = new List<Mail>();
        private Chore chore;

        public bool IsActive()
        {
            return dialogTr != null;
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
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
            contentTr = dialogTr.FindChildByPath<RectTransform>("Content");
            itemTemplate = contentTr.FindChildByPath<RectTransform>("Item");
            itemTemplate.SetActive(false);
            FillRows();
            new Opening().Dispatch();
            SoundModule.PlaySound("PopupOpen");
            chore = Chore.Execute(DialogAnimation.ZoomIn(dialogTr, backgroundCg, true));
        }

        private void FillRows()
        {
            foreach (var child in contentTr.FindChilds<RectTransform>())
            {
                if (child != itemTemplate)
                    Object.Destroy(child.gameObject);
            }
            shown.Clear();
            foreach (var mail in mailModule.Mails)
            {
                var row = Object.Instantiate(itemTemplate, contentTr);
                row.name = "Mail" + shown.Count;
                row.FindChildByPath<Text>("TitleText").SetText(mail.SenderDisplayName ?? mail.Title);
                row.FindChildByPath<Text>("Text").SetText(mail.Content);
                row.SetActive(true);
                shown.Add(mail);
            }
            dialogTr.FindChildByPath<RectTransform>("Empty").SetActive(shown.Count == 0);
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler_Receive(InputAssistant.Clicked msg)
        {
            var row = msg.GameObject != null ? msg.GameObject.transform.parent : null;
            int index;
            if (!IsActive() || row == null || msg.GameObject.name != "ReceiveButton" || row.parent != contentTr
                || !row.name.StartsWith("Mail") || !int.TryParse(row.name.Substring(4), out index))
                yield break;
            SoundModule.PlaySound("ButtonClick");
            InputBlockModule.Block();
            var take = new TakeMailsReq { MailIds = new List<long> { shown[index].Id } };
            yield return WaitFor.Reply(take);
            if (take.Success)
            {
                mailModule.Mails.Remove(shown[index]);
                yield return WaitFor.Reply(new SyncReqV3());
            }
            InputBlockModule.Allow();
            if (IsActive())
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

        private void Close()
        {
            if (!IsActive() || (chore != null && chore.IsExecuting))
                return;
            SoundModule.PlaySound("PopupClose");
            chore = Chore.Execute(CloseChore());
        }

        private IEnumerator CloseChore()
        {
            yield return DialogAnimation.ZoomOut(dialogTr, backgroundCg, true);
            PrefabPool.Despawn(dialogTr.gameObject);
            dialogTr = null;
            canvasTr.SetActive(false);
            new Closed().Dispatch();
        }
    }
}
