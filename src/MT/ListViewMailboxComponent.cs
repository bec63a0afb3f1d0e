/*
 * Renders one mailbox row in one of three panels: a heart panel for received or requested hearts,
 * an ad panel, or a mail panel for GM and system mail. SetData empties the id lists, picks the
 * panel from the description, fills it and records it as SelectedPanel, whose position and opacity
 * it resets at the end. Heart rows keep MailIds, SenderIds, MailType and senderName, so Pop can
 * later remove ids and hide sender slots. UpdateTexts rebuilds the caption and count from that
 * same state. ListViewMailboxDescription is the plain data that SetData reads.
 */
using System.Collections.Generic;
using MT.View;
using MT.View.UI;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;
using MT.Service;
using MT.Common;
using MT.Localize;

namespace MT
{
    public class ListViewMailboxComponent : ListViewItem, IViewData<ListViewMailboxDescription>
    {
        [SerializeField] public RectTransform HeartLayout;
        [SerializeField] public RectTransform AdLayout;
        [SerializeField] public RectTransform MailLayout;
        [SerializeField] public Text Text;
        [SerializeField] public Image Heart;
        [SerializeField] public Transform Sender1;
        [SerializeField] public Transform Sender2;
        [SerializeField] public Transform Sender3;
        [SerializeField] public Transform Sender4;
        [SerializeField] public Transform Sender5;
        [SerializeField] public Image Sender1Image;
        [SerializeField] public Image Sender2Image;
        [SerializeField] public Image Sender3Image;
        [SerializeField] public Image Sender4Image;
        [SerializeField] public Image Sender5Image;
        [SerializeField] public Transform ConfirmObject;
        [SerializeField] public Text ConfirmCount;
        [SerializeField] public Transform GiveObject;
        [SerializeField] public Text GiveCount;

        /// <summary>
        /// SetData indexes entry 2 for GM and system mail, so this list needs at least three
        /// buttons for those rows; EnableButton toggles every entry.
        /// </summary>
        [SerializeField] public List<Button> ConfirmButtons = new List<Button>();
        [SerializeField] public Image MailIconNoItem;
        [SerializeField] public Image MailIcon;
        [SerializeField] public Transform MailCoinCountParent;
        [SerializeField] public Text MailCoinCount;
        [SerializeField] public Transform MailItemCountParent;
        [SerializeField] public Text MailItemCount;
        [SerializeField] public Text MailTitleText;
        [SerializeField] public Text MailText;
        [SerializeField] public Text MailConfirmText;
        [SerializeField] public Text TimeLeftText;
        [SerializeField] public Button DeleteMailButton;

        /// <summary>
        /// Tutorial key that SetData checks before spawning the ad arrow and that ClearAdTutorial
        /// marks as cleared.
        /// </summary>
        private const string MAIL_AD = "MAIL_AD";

        public MailType MailType;
        /// <summary>
        /// Ids of the mails grouped in this row; Pop trims it from the end, and UpdateTexts uses
        /// its count to choose singular or plural wording.
        /// </summary>
        public List<long> MailIds = new List<long>();
        public List<long> SenderIds = new List<long>();
        public Mail Mail;
        /// <summary>
        /// Panel shown for the current data; SetData assigns it and then resets it to x 0 with full
        /// opacity.
        /// </summary>
        public RectTransform SelectedPanel;

        private string senderName;
        /// <summary>
        /// Pooled arrow on the ad panel; it stays non-null while spawned, so SetData spawns at most
        /// one until ClearAdTutorial despawns it.
        /// </summary>
        private GameObject tutorialArrow;

        public void SetData(ListViewMailboxDescription item)
        {
            // Cleared first so that no branch, the ad branch included, keeps ids from the row this
            // component showed before.
            MailIds.Clear();
            SenderIds.Clear();
            // A null item shows an empty heart panel with all sender slots hidden and no text.
            if (null == item)
            {
                MailType = MailType.Normal;
                senderName = string.Empty;
                Sender1.SetActive(false);
                Sender2.SetActive(false);
                Sender3.SetActive(false);
                Sender4.SetActive(false);
                Sender5.SetActive(false);
                Text.SetText(string.Empty);
                HeartLayout.SetActive(true);
                AdLayout.SetActive(false);
                MailLayout.SetActive(false);
                SelectedPanel = HeartLayout.RectTransform();
            }
            else if (item.IsAdItem)
            {
                HeartLayout.SetActive(false);
                AdLayout.SetActive(true);
                MailLayout.SetActive(false);
                SelectedPanel = AdLayout.RectTransform();

                // The arrow appears only while the MAIL_AD tutorial is not cleared, and the null
                // check stops a second SetData call from spawning another one.
                if (!Tutorial.IsCleared(MAIL_AD) && null == tutorialArrow)
                {
                    var arrowAnchor = AdLayout.FindChildByPath<RectTransform>("ArrowAnchor");

                    tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", arrowAnchor, "Arrow", false);
                    tutorialArrow.SetActive(true);
                    // Zero anchored position and identity rotation put the arrow exactly on
                    // ArrowAnchor, however the pooled instance was left.
                    tutorialArrow.transform.RectTransform().anchoredPosition = new Vector2(0.0f, 0.0f);
                    tutorialArrow.transform.localRotation = Quaternion.identity;
                }
            }
            else if (item.MailType == MailType.Heart || item.MailType == MailType.HeartAsking)
            {
                HeartLayout.SetActive(true);
                AdLayout.SetActive(false);
                MailLayout.SetActive(false);
                SelectedPanel = HeartLayout.RectTransform();

                MailIds.AddRange(item.MailIds);
                SenderIds.AddRange(item.SenderIds);
                // MailType and senderName must be set before UpdateTexts below, which reads both.
                MailType = item.MailType;
                senderName = item.SenderName;

                // Each of the five slots shows a sprite only when the list has one at its index:
                // with 3 sprites, slots 1 to 3 show, and slots 4 and 5 are hidden with null
                // sprites. Sprites beyond the fifth are not shown.
                Sender1Image.sprite = 0 < item.Sprites.Count ? item.Sprites[0] : (null);
                Sender1.SetActive(0 < item.Sprites.Count);
                Sender2Image.sprite = 1 < item.Sprites.Count ? item.Sprites[1] : (null);
                Sender2.SetActive(1 < item.Sprites.Count);
                Sender3Image.sprite = 2 < item.Sprites.Count ? item.Sprites[2] : (null);
                Sender3.SetActive(2 < item.Sprites.Count);
                Sender4Image.sprite = 3 < item.Sprites.Count ? item.Sprites[3] : (null);
                Sender4.SetActive(3 < item.Sprites.Count);
                Sender5Image.sprite = 4 < item.Sprites.Count ? item.Sprites[4] : (null);
                Sender5.SetActive(4 < item.Sprites.Count);

                UpdateTexts();

                // A HeartAsking row shows the give count; any other heart row shows the confirm
                // count.
                ConfirmObject.SetActive(MailType != MailType.HeartAsking);
                GiveObject.SetActive(MailType == MailType.HeartAsking);
            }
            else if (item.MailType == MailType.GMMail || item.MailType == MailType.SystemMail)
            {
                HeartLayout.SetActive(false);
                AdLayout.SetActive(false);
                MailLayout.SetActive(true);
                SelectedPanel = MailLayout.RectTransform();
                Mail = item.Mail;
                MailType = item.MailType;

                MailTitleText.SetText(item.SenderName);
                MailText.SetText(item.Text);
                TimeLeftText.SetText(item.TimeLeftText);
                MailIds.AddRange(item.MailIds);

                // A zero ItemCount means a text-only mail, which gets the no-item icon and an OK
                // button instead of a receive button.
                MailIconNoItem.SetActive(item.ItemCount == 0);
                MailIcon.SetActive(!(item.ItemCount == 0));
                if (item.ItemCount != 0)
                {
                    MailIcon.sprite = item.Icon;
                    MailConfirmText.SetLocalizedText("btn_receive");
                    // Free and cash coins show a plain number in the coin badge; every other item
                    // type uses the item badge.
                    if (item.ItemType == ServerItemType.FreeCoin || item.ItemType == ServerItemType.CashCoin)
                    {
                        MailItemCountParent.SetActive(false);
                        MailCoinCountParent.SetActive(true);
                        MailCoinCount.SetText(item.ItemCount.ToString());
                    }
                    else
                    {
                        MailCoinCountParent.SetActive(false);
                        MailItemCountParent.SetActive(true);
                        // Time-limited items read ItemCount as minutes, so 90 becomes a TimeSpan
                        // of 1 hour 30 minutes; other items show as "x90".
                        if (ServerItemTypeUtil.IsTimeLimited(item.ItemType))
                            MailItemCount.GetLocalizedTimeSpanShort(new System.TimeSpan(0, item.ItemCount, 0));
                        else
                            MailItemCount.SetText("x" + item.ItemCount);
                    }

                    // True when the mail never expires or the current UTC time is still before its
                    // expiry; then the receive button shows, otherwise only the delete button
                    // does.
                    var viewBtnCheckScaleEffect = (!Mail.IsExpirable || TimeModule.UtcNow() < Mail.ExpiredAtUtc);
                    ConfirmButtons[2].transform.SetActive(viewBtnCheckScaleEffect);
                    DeleteMailButton.transform.SetActive(!viewBtnCheckScaleEffect);
                }
                else
                {
                    MailConfirmText.SetLocalizedText("btn_ok");
                    ConfirmButtons[2].transform.SetActive(true);
                }
            }

            // Puts the selected panel back at local x 0, keeping its y, and makes it fully opaque;
            // the panel must carry a CanvasGroup component.
            SelectedPanel.SetLocalPositionXY(0.0f, SelectedPanel.transform.localPosition.y);
            SelectedPanel.GetComponent<CanvasGroup>().alpha = 1.0f;
        }

        /// <summary>
        /// Removes count ids from the end of MailIds and hides the sender slot that matches the
        /// size before each removal. With 3 ids, Pop(2) hides slot 3 and then slot 2, leaving slot
        /// 1. count must not exceed MailIds.Count, since RemoveAt(-1) throws, and sizes above five
        /// remove an id without hiding any slot.
        /// </summary>
        public void Pop(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var size = MailIds.Count;
                MailIds.RemoveAt(size - 1);
                if (1 == size)
                {
                    Sender1Image.sprite = (null);
                    Sender1.SetActive(false);
                }
                else if (2 == size)
                {
                    Sender2Image.sprite = (null);
                    Sender2.SetActive(false);
                }
                else if (3 == size)
                {
                    Sender3Image.sprite = (null);
                    Sender3.SetActive(false);
                }
                else if (4 == size)
                {
                    Sender4Image.sprite = (null);
                    Sender4.SetActive(false);
                }
                else if (5 == size)
                {
                    Sender5Image.sprite = (null);
                    Sender5.SetActive(false);
                }
            }
            // Refreshes the caption and count for the ids that remain.
            UpdateTexts();
        }

        public void EnableButton(bool enable)
        {
            // Uses SetActive, so a disabled button is hidden rather than greyed out.
            foreach (var button in ConfirmButtons)
                button.SetActive(enable);
        }

        /// <summary>
        /// Despawns the arrow if one exists and records the tutorial as cleared, so later SetData
        /// calls no longer spawn it.
        /// </summary>
        public void ClearAdTutorial()
        {
            if (tutorialArrow)
            {
                PrefabPool.Despawn(tutorialArrow, true);
                tutorialArrow = null;
            }
            Tutorial.AddCleared(MAIL_AD);
        }

        void UpdateTexts()
        {
            if (MailType == MailType.HeartAsking)
            {
                // Exactly one id selects the single-sender key; any other count, zero included,
                // selects the multi key. senderName is passed as the format argument.
                Text.SetText(string.Format((1 == MailIds.Count) ? I18N.GetText("desc_heartRequested") : I18N.GetText("desc_heartRequestedMulti"), senderName));
                GiveCount.SetText(MailIds.Count.ToString());
            }
            else
            {
                Text.SetText(string.Format((1 == MailIds.Count) ? I18N.GetText("desc_heartReceived") : I18N.GetText("desc_heartReceivedMulti"), senderName));
                ConfirmCount.SetText(MailIds.Count.ToString());
            }
        }
    }

    /// <summary>
    /// Data for one mailbox row; SetData checks IsAdItem before it looks at MailType.
    /// </summary>
    public class ListViewMailboxDescription
    {
        public bool IsAdItem;
        public string SenderName;
        public MailType MailType;
        public string Text;
        public Sprite Icon;
        public ServerItemType ItemType;
        public int ItemCount;
        public List<Sprite> Sprites;
        public string ConfirmText;
        public string TimeLeftText;
        public Mail Mail;

        public List<long> MailIds = new List<long>();
        public List<long> SenderIds = new List<long>();

        /// <summary>
        /// Empties the id lists and releases the sprite list after emptying it, so the description
        /// can be filled again.
        /// </summary>
        public void Clear()
        {
            if (null != Sprites)
            {
                Sprites.Clear();
                Sprites = null;
            }
            MailIds.Clear();
            SenderIds.Clear();
        }
    }
}
