/*
 * Runs the town story-quest dialog: a list of current quests with star costs, an episode progress
 * bar, a gift box for the episode clear reward, and an optional ad row. The static ShowDialog
 * disables the town menu and dispatches DialogShowRequested after a delay; the handler for that
 * message re-enables the menu and runs ShowDialogImpl. Starting a quest runs ProcessClearQuest,
 * which spends stars, records clearedQuestId and closes the dialog. The next open then takes the
 * cleared path: it animates progress and appends newly unlockable quests instead of rebuilding the
 * list. Most input handlers check IsInteractable, so they do nothing while the list, clear or
 * tween chores are running.
 */
using UnityEngine;
using UnityEngine.UI;
using TOYSDK;
using Melvezo;
using MT.Model;
using MT.Common;
using UIWidgets;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace MT
{
    public class TownStoryDialog : Module
    {
        /// <summary>
        /// Dispatched after a delay by ShowDialog; handling it opens the dialog.
        /// </summary>
        public class DialogShowRequested : MessageBase { }
        /// <summary>
        /// Sent at the end of CloseDialogImpl each time the dialog finishes closing, reusing the
        /// single closedMsg instance.
        /// </summary>
        public class DialogClosed : MessageBase { }

        [SceneObject("UIRoot/CustomDialogCanvas")]        RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas")]        Canvas canvas;
        /// <summary>
        /// Faded together with the dialog by the zoom animations; clicking it closes the dialog
        /// while the close button is visible.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas/Background")] CanvasGroup backgroundCg;
        /// <summary>
        /// Its sorting order is used to place the dialog canvas one layer below it while the dialog
        /// is open.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas")] Canvas statusCanvas;

        [Prefab("Town/TownStoryDialog", parentPath: "UIRoot/CustomDialogCanvas", instanceName: "TownStoryDialog")]        RectTransform townStoryDialog;
        [Prefab("Town/TownStoryDialog", ChildPath = "StoryQuestList")]                                            ListViewTownStory storyQuestList;

        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/EpisodeText")]                               Text episodeText;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/ChapterNameText")]                           Text chapterNameText;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/Progressbar")]                               Progressbar progressbar;
        /// <summary>
        /// Shown only when UpdateGiftBox finds a reward with items; tapping it shows clearReward in
        /// a bubble.
        /// </summary>
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/Progressbar/GiftBox")]                       RectTransform giftBox;
        [Prefab("Town/TownStoryDialog", ChildPath = "Frame")]                                                     GameObject frame;
        /// <summary>
        /// Hidden during the forced quest-select tutorial and at episode end; the background and
        /// back key close the dialog only while this is active.
        /// </summary>
        [Prefab("Town/TownStoryDialog", ChildPath = "Frame/CloseStoryDialog")]                                    GameObject closeStoryDialog;
        [Injection]        StarStatus starStatus;
        [Injection]        StoryQuest storyQuest;
        [Injection]        AdModule adModule;
        [Injection]        TownPopupSequenceModule townPopupSequenceModule;

        /// <summary>
        /// Delay in seconds passed to ShowDialog when the dialog reopens after an episode clear.
        /// </summary>
        public const float ENTER_TOWN_SHOW_DIALOG_DELAY = 0.5f;

        readonly DialogClosed closedMsg = new DialogClosed();
        /// <summary>
        /// When null or empty, the next open rebuilds the list from scratch. When ProcessClearQuest
        /// has set it, the next open takes the cleared path, which resets it to null at its end.
        /// </summary>
        string clearedQuestId = null;

        /// <summary>
        /// Sorting order of the dialog canvas, saved by OpenDialog and restored by CloseDialogImpl.
        /// </summary>
        int originalSortingOrder = 0;
        /// <summary>
        /// Server items for the gift-box bubble; null when the current reward has no items.
        /// </summary>
        List<ServerItem> clearReward;

        /// <summary>
        /// While any of the first three chores is executing, IsInteractable returns false; a null
        /// chore counts as finished.
        /// </summary>
        [Managed]        Chore dialogTweenChore      = null;
        [Managed]        Chore clearQuestChore       = null;
        [Managed]        Chore updateListChore       = null;
        /// <summary>
        /// Progress bar animation; cleaned up at the start of CloseDialogImpl.
        /// </summary>
        [Managed]        Chore progressChore         = null;

        /// <summary>
        /// Starts hidden with the bar already set, so the bar's value is the baseline the cleared
        /// path later compares against.
        /// </summary>
        public override void OnRegistered()
        {
            townStoryDialog.SetActive(false);
            SetProgressBar(storyQuest.GetEpisodeProgress());
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/CloseStoryDialog", ChoreScheme.SingleManaged)]
        IEnumerator Handler_CloseStoryDialog(InputAssistant.Clicked msg)
        {
            if (!IsInteractable())
                yield break;

            SoundModule.PlaySound("ButtonClick");
            yield return CloseDialogImpl(true, true);
        }

        [Handler("CustomDialogCanvas/Background", ChoreScheme.SingleManaged)]
        IEnumerator Handler_Background(InputAssistant.PointerClicked msg)
        {
            // Background clicks close only an open dialog whose close button is visible, so the
            // forced tutorial and the end-of-episode display cannot be dismissed this way.
            if (!townStoryDialog.GetActiveSelf())
                yield break;

            if (!closeStoryDialog.transform.GetActiveSelf())
                yield break;

            if (!IsInteractable())
                yield break;

            yield return CloseDialogImpl();
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(BackKeyModule.CloseCostumDialogCall call)
        {
            // Same guards as the background click, applied to the back key.
            if (!townStoryDialog.GetActiveSelf())
                yield break;

            if (!closeStoryDialog.transform.GetActiveSelf())
                yield break;

            if (!IsInteractable())
                yield break;

            yield return CloseDialogImpl();
        }

        /// <summary>
        /// ShowDialog disabled the menu under the same tag; it is turned back on here before the
        /// dialog opens.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(DialogShowRequested msg)
        {
            // turn on player menu for touch
            new TownMenu.SetEnableCall() { Tag = "TownStoryDialog", EnableStatus = MenuType.All }.Dispatch();

            yield return ShowDialogImpl();
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/StartStoryQuest", ChoreScheme.SingleManaged)]
        IEnumerator Handler_StartStoryQuest(InputAssistant.Clicked msg)
        {
            if (!IsInteractable())
                yield break;

            // Any start tap ends the forced quest-select tutorial and removes its arrow, even when
            // stars turn out to be short.
            new TownTutorial.FinishCall() { Kind = TownTutorial.Kind.QuestSelectForced }.Dispatch();
            RemoveTutorialArrow();

            var component = msg.GameObject.GetComponentInParent<ListViewTownStoryComponent>();
            // The cost is parsed from the tapped row's displayed star-cost text.
            int need = component.StarCost.text.ToInt();
            // Example: a cost of 5 with 3 stars held shows the no-star dialog. Confirming closes
            // this dialog and requests the current stage; cancelling leaves the dialog open.
            if (need > SyncResources.Star)
            {
                CharacterReplacePrefabDialog dialog = CharacterReplacePrefabDialog.Show(
                    I18N.GetText("dialog_noStarTitle"),
                    I18N.GetText("dialog_noStarDesc"),
                    I18N.GetText("btn_startNow"),
                    "UI/NeedStarDialog",
                    "ContentImage",
                    DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

                yield return DialogEx.WaitForClose(dialog);
                if (!dialog.IsConfirmed)
                    yield break;

                yield return CloseDialogImpl();
                new PlayStageMenu.PlayCurrentStageCall().Dispatch();
                yield break;
            }

            // Stored in clearQuestChore so IsInteractable blocks other input for the whole clear
            // sequence, including the popups that follow the close.
            clearQuestChore = Chore.Execute(ProcessClearQuest(component));
            yield return clearQuestChore;
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/WatchButton")]
        void Handler_WatchButton(InputAssistant.Clicked msg)
        {
            // The ad row button does nothing when no ad is available.
            if (adModule.IsAvailable(AdKind.TodoList))
            {
                adModule.Show(AdKind.TodoList);
            }
        }

        [Handler]
        IEnumerator Handler(AdModule.WatchFinished msg)
        {
            if (msg.AdKind != AdKind.TodoList) yield break;
            // The ad row is removed only once the ad kind is no longer available after a view, so
            // it stays while further views remain.
            if (adModule.IsAvailable(AdKind.TodoList)) yield break;

            // The ad row is found by its flag because its position depends on how many quests are
            // listed.
            int index = storyQuestList.DataSource.FindIndex(description => description.IsAdItem);
            yield return storyQuestList.RemoveItemWithAnimation(index);
            yield break;
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/GiftBox")]
        void Handler_GiftBox(InputAssistant.PointerDown msg)
        {
            if (!IsInteractable())
                return;

            // The bubble opens only while the gift box is showing and UpdateGiftBox has found
            // reward items.
            if (!giftBox.GetActiveSelf())
                return;

            if (clearReward == null || clearReward.Count == 0)
                return;

            SoundModule.PlaySound("ButtonClick");
            // The offset places the bubble slightly right of and above the gift box, in world
            // units.
            RewardBubble.Show(new RewardBubble.Option()
            {
                RewardItems = clearReward,
                Style = RewardBubble.Style.Upper,
                TipDir = RewardBubble.TipDir.Left,
                Position = giftBox.position + new Vector3(0.015f, 0.1f),
                Scale = 1.0f
            });
        }

        public static void ShowDialog(float delayed = 0f)
        {
            // The menu is disabled at once, before the delayed request arrives.
            new TownMenu.SetEnableCall() { Tag = "TownStoryDialog", EnableStatus = MenuType.None }.Dispatch();
            new DialogShowRequested().DelayedDispatch(delayed);
        }

        public bool IsActive()
        {
            return townStoryDialog.GetActiveSelf();
        }

        public int GetProgressBarValue()
        {
            return progressbar.Value;
        }

        bool IsInteractable()
        {
            if (clearQuestChore != null && clearQuestChore.IsExecuting)
                return false;

            if (updateListChore != null && updateListChore.IsExecuting)
                return false;

            if (dialogTweenChore != null && dialogTweenChore.IsExecuting)
                return false;

            return true;
        }

        IEnumerator ShowDialogImpl(bool isEndEpisode = false)
        {
            // Opening an already-open dialog is ignored.
            if (townStoryDialog.GetActiveSelf())
                yield break;

            // 광고 미리 가져오기
            adModule.Load(AdKind.TodoList); 

            // hide player menu
            new TownMenu.SetVisibleCall() { Tag = this.ToString(), VisibleStatus = MenuType.None }.Dispatch();

            // block all input
            TownCanvasController.SetBlockStatus(true);

            // remove ad
            // ReSharper disable once ReplaceWithSingleCallToRemoveAll -- WebGL IL2CPP java.lang.NullPointerException 대응
            storyQuestList.DataSource.RemoveAll(description => description.IsAdItem);

            // hide character
            new CharacterViewModule.SetCharacterVisibleCall() { Status = false, Delay = 0.1f }.Dispatch();

            // Update quest
            updateListChore = Chore.Execute(
                clearedQuestId.IsNullOrEmpty() ? UpdateAndOpenDialog() : UpdateAndOpenClearedDialog(isEndEpisode));

            // The rows built next are chosen by clearedQuestId. Ad rows were stripped above, and
            // each path appends one again only when an ad is available.
            yield return updateListChore;
            // The new-mark on the story quest menu is cleared only after the dialog has finished
            // opening.
            new StoryQuestMenu.SetNewMarkStatusCall() { IsActive = false }.Dispatch();
        }

        IEnumerator CloseDialogImpl(bool showTownMenu = true, bool showCharacter = true)
        {
            // Runs first, so a progress animation still under way does not continue after the
            // dialog hides.
            Smart.Cleanup(ref progressChore);

            SoundModule.PlaySound("PopupClose", delay: 0.2f);
            if (showCharacter) new CharacterViewModule.SetCharacterVisibleCall() { Status = true }.Dispatch();
            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomOut(townStoryDialog, backgroundCg, true));
            yield return dialogTweenChore;

            // Re-enabled for the next open, because OpenDialog may have hidden it.
            closeStoryDialog.SetActive(true);

            // hide dialog
            townStoryDialog.SetActive(false);
            canvasTr.SetActive(false);

            // show player menu
            if (showTownMenu)
                new TownMenu.SetVisibleCall() { Tag = this.ToString(), VisibleStatus = MenuType.All }.Dispatch();

            // unblock input
            TownCanvasController.SetBlockStatus(false);

            // Restores the order saved by OpenDialog, so the canvas no longer sits just under the
            // status canvas.
            canvas.sortingOrder = originalSortingOrder;
            closedMsg.Dispatch();
        }

        /// <summary>
        /// Full rebuild: refreshes quest state, texts, the bar and the gift box. It then replaces
        /// the list with one row per current quest from the quest table, plus an ad row if an ad is
        /// available.
        /// </summary>
        IEnumerator UpdateAndOpenDialog()
        {
            // Update
            storyQuest.UpdateQuest();

            // Client text update
            TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
            TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));
            SetProgressBar(storyQuest.GetEpisodeProgress());
            UpdateGiftBox();

            // Cleared before filling, so rows from a previous open are not duplicated.
            storyQuestList.DataSource.Clear();
            foreach (var questId in StoryStorage.CurrentQuests)
            {
                var row = GameDB.QuestTable.IdMap[questId];
                // Icons load from Resources at UI/Icons/<icon name>.
                var description = new ListViewTownStoryDescription()
                {
                    QuestId = row.Id,
                    Icon = Resources.Load<Sprite>(string.Format("{0}/{1}", "UI/Icons", row.Icon)),
                    Name = StoryQuestDB.GetLocalizedDesc(row),
                    StarCost = row.Cost,
                };
                storyQuestList.DataSource.Add(description);
            }
            if (adModule.IsAvailable(AdKind.TodoList))
            {
                storyQuestList.DataSource.Add(new ListViewTownStoryDescription()
                {
                    IsAdItem = true
                });
            }

            yield return OpenDialog();
        }

        /// <summary>
        /// Reopen after a clear. The list keeps its rows, minus the cleared one already animated
        /// out by ProcessClearQuest, and new rows are only appended.
        /// </summary>
        IEnumerator UpdateAndOpenClearedDialog(bool isEndEpisode)
        {
            // Update
            storyQuest.UpdateQuest();

            // Client text update
            TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
            TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));
            int progress = storyQuest.GetEpisodeProgress();
            // A value not above the bar, e.g. bar at 80 and a new episode reporting 0, is set at
            // once; a higher value is animated after the dialog opens.
            if (progress <= progressbar.Value)
                SetProgressBar(storyQuest.GetEpisodeProgress());
            UpdateGiftBox();

            // At episode end the close button is hidden, so the player cannot close the dialog
            // before it closes itself.
            yield return OpenDialog(isEndEpisode);

            // Example: with the bar at 40 and progress at 60, the bar animates from 40 to 60. At
            // episode end the target is the bar's maximum instead.
            if (progressbar.Value < progress)
            {
                progressChore = Chore.Execute(PlayProgressAnimation(isEndEpisode ? progressbar.Max : progress));
            }

            if (isEndEpisode)
            {
                // Waits for the animation plus one frame, then closes without showing the town
                // menu; ProcessClearQuest goes on to the clear popups.
                yield return progressChore;
                yield return WaitFor.Update();

                yield return CloseDialogImpl(showTownMenu: false);
            }
            else
            {
                yield return AddItems();
            }
            // Reset only here, so the next plain open rebuilds the list.
            clearedQuestId = null;
        }

        IEnumerator OpenDialog(bool hideCloseButton = false)
        {
            this.originalSortingOrder = canvas.sortingOrder;
            // One below the status canvas, so the status display is drawn above the dialog while
            // it is open.
            canvas.sortingOrder = statusCanvas.sortingOrder - 1;

            SoundModule.PlaySound("PopupOpen");
            canvasTr.SetActive(true);

            // Scale starts at zero so the zoom-in grows the dialog from nothing.
            townStoryDialog.localScale = Vector3.zero;
            townStoryDialog.SetActive(true);
            frame.SetActive(true);
            closeStoryDialog.SetActive(!hideCloseButton && TownTutorial.GetCurrentKind() != TownTutorial.Kind.QuestSelectForced);
            // Removes any leftover arrow; a new one is added only after the zoom finishes, so its
            // position is read at full scale.
            RemoveTutorialArrow();

            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomIn(townStoryDialog, backgroundCg, true));
            yield return dialogTweenChore;

            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.QuestSelectForced)
                AddTutorialArrow();
        }

        IEnumerator ClearItem(ListViewTownStoryComponent component)
        {
            SoundModule.PlaySound("QuestComplete");
            // Animates the tapped row out by its list index.
            yield return storyQuestList.RemoveItemWithAnimation(component.Index);
        }

        /// <summary>
        /// Builds a row for each newly unlockable quest plus an optional ad row, and animates them
        /// in only when there is at least one.
        /// </summary>
        IEnumerator AddItems()
        {
            var descriptions = new List<ListViewTownStoryDescription>();
            foreach (var row in storyQuest.NewUnlockableQuests)
            {
                descriptions.Add(new ListViewTownStoryDescription()
                {
                    QuestId = row.Id,
                    Icon = Resources.Load<Sprite>(string.Format("{0}/{1}", "UI/Icons", row.Icon)),
                    Name = StoryQuestDB.GetLocalizedDesc(row),
                    StarCost = row.Cost,
                });
            }
            if (adModule.IsAvailable(AdKind.TodoList))
            {
                descriptions.Add(new ListViewTownStoryDescription()
                {
                    IsAdItem = true
                });
            }
            if (descriptions.Count > 0)
            {
                yield return storyQuestList.AddItemWithAnimation(descriptions);
            }
        }

        /// <summary>
        /// Order matters. Stars fly and the button bounces while the dialog is still visible.
        /// clearedQuestId is set before the close, so the next ShowDialogImpl takes the cleared
        /// path.
        /// </summary>
        IEnumerator ProcessClearQuest(ListViewTownStoryComponent component)
        {
            GameObject image = component.StartButton.gameObject.FindChild("Image");
            int need = component.StarCost.text.ToInt();
            // Passes the star total minus the cost, e.g. 12 held and a cost of 5 gives 7.
            starStatus.SetTrackMode(false, SyncResources.Star - need);
            yield return starStatus.FlyToTarget(image.transform.RectTransform(), need);
            yield return PlayBounceAnimation(component.StartButton.RectTransform());

            clearedQuestId = component.QuestId;
            yield return ClearItem(component);
            // Closes without showing the menu or the character; both are shown again near the end
            // of this sequence.
            yield return CloseDialogImpl(false, false);
            new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.None }.Dispatch(); // 결과 창이 닫힐 때 다시 표시됨

            // 해금 팝업
            yield return storyQuest.ClearQuest(clearedQuestId, need);

            // After ClearQuest, clearing the first quest of a chapter or episode shows its start
            // dialog. An episode start also resets the bar to the new episode's progress.
            if (storyQuest.IsChapterFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowChapterStartDialog();
            }

            if (storyQuest.IsEpisodeFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowEpisodeStartDialog();
                SetProgressBar(storyQuest.GetEpisodeProgress());
            }

            // Both flags are read once, before any clear dialog runs, and they drive the rest of
            // the sequence.
            var isEpisodeCleared = storyQuest.IsCurrentEpisodeCleared();
            var isChapterCleared = storyQuest.IsCurrentChapterCleared();
            if (isEpisodeCleared)
            {
                var areaNumber = StoryStorage.CurrentAreaNumber;
                var dayNumber = StoryStorage.CurrentDayNumber;
                ClearRewardDB.RewardData rewardData = storyQuest.GetClearReward(areaNumber, dayNumber);
                // Area and day are read before this reopen. Reopening in end-of-episode mode
                // animates the bar to full and closes again before the episode clear dialog
                // appears.
                yield return ShowDialogImpl(true);
                yield return storyQuest.ShowEpisodeClearDialog(rewardData); // 클리어

                if (isChapterCleared) // 챕터 엔딩
                {
                    yield return storyQuest.ShowChapterClearDialog(areaNumber);
                }

                if (TransitionManager.OnTransition)
                    TransitionManager.TransitionOff();
            }

            if (isChapterCleared)
            {
                // 팝업 시퀀스 타이밍 문제 없도록 delay
                yield return WaitFor.GameSeconds(0.3f);
                // The evaluation key is built from the current area number.
                yield return TownPopupSequenceModule.ShowEvaluationDialog("StoryCleared_" + StoryStorage.CurrentAreaNumber);
            }

            // 신규해금 퀘스트 반영
            yield return storyQuest.UpdateUnlockableQuest();

            new CharacterViewModule.SetCharacterVisibleCall() { Status = true, Immediately = true }.Dispatch();
            // After an episode clear the menu stays hidden here, and the dialog reopens after
            // ENTER_TOWN_SHOW_DIALOG_DELAY.
            if (!isEpisodeCleared)
                new TownMenu.SetVisibleCall() { Tag = this.ToString(), VisibleStatus = MenuType.All }.Dispatch();
            new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.Default }.Dispatch();
            if (isEpisodeCleared)
            {
                ShowDialog(ENTER_TOWN_SHOW_DIALOG_DELAY);
            }
        }

        /// <summary>
        /// Sets the bar without animation, capped at 100. At exactly 100 the full texture replaces
        /// the normal one when both children are found: 130 becomes 100 with the full texture,
        /// while 99 shows the normal one. Each call notifies the story quest menu.
        /// </summary>
        void SetProgressBar(int targetValue) // for showing text
        {
            targetValue = Math.Min(targetValue, 100);
            progressbar.Value = targetValue;
            var fullBar = progressbar.transform.FindChildByExactPath("DeterminateBar/Mask/Fullbar/TextureNormal");
            var targetBar = progressbar.transform.FindChildByExactPath("DeterminateBar/Mask/Fullbar/TextureFull");

            if (fullBar != null && targetBar != null)
            {
                fullBar.SetActive(targetValue != 100);
                targetBar.SetActive(targetValue == 100);
            }
            new StoryQuestMenu.UpdateCall().Dispatch();
        }

        /// <summary>
        /// Animates toward the target and restarts the progress sound whenever it stops during the
        /// animation, then plays the end sound.
        /// </summary>
        IEnumerator PlayProgressAnimation(int targetValue)
        {
            var runtimeProgressBar = progressbar;
            runtimeProgressBar.Animate(targetValue);

            while (runtimeProgressBar.IsAnimationRun)
            {
                if (!SoundModule.IsPlaying("QuestProgress"))
                    SoundModule.PlaySound("QuestProgress");
                
                yield return WaitFor.Update();
            }

            SoundModule.PlaySound("QuestProgressEnd");
            SetProgressBar(targetValue); // 이어서 보여주는 팝업이 있을 수 있으니 강제 설정
        }

        /// <summary>
        /// Disables any Animator so it cannot override the scale during the tweens. The button then
        /// scales up by 1.2 and back in two 0.175-second steps, so 1 goes to 1.2 and returns to 1.
        /// </summary>
        IEnumerator PlayBounceAnimation(RectTransform tr)
        {
            Animator animator = tr.GetComponent<Animator>();
            if (animator != null)
                animator.enabled = false;

            Vector3 originalScale = tr.localScale;
            yield return TweenAnimation.Play(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                Tr = tr,
                ScaleFrom = originalScale,
                ScaleTo = originalScale * 1.2f,
                Duration = 0.175f,
            });
            // Starts from the current scale and ends at the saved one, so the button finishes at
            // its original size.
            yield return TweenAnimation.Play(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                Tr = tr,
                ScaleFrom = tr.localScale,
                ScaleTo = originalScale,
                Duration = 0.175f,
            });

            if (animator != null)
                animator.enabled = true;
        }

        /// <summary>
        /// Uses the reward for the current area and day, or, when progress is exactly 100, for the
        /// previous chapter and episode.
        /// </summary>
        void UpdateGiftBox()
        {
            int area = StoryStorage.CurrentAreaNumber;
            int day = StoryStorage.CurrentDayNumber;
            if (storyQuest.GetEpisodeProgress() == 100)
            {
                storyQuest.GetPrevChapterAndEpisode(out area, out day);
            }
            var rewardData = storyQuest.GetClearReward(area, day);

            // A missing id or an empty item list hides the box and nulls clearReward, which stops
            // the gift-box handler from opening a bubble.
            if (rewardData.Id.IsNullOrEmpty() || rewardData.Item == null || rewardData.Item.Count == 0)
            {
                giftBox.SetActive(false);
                clearReward = null;
                return;
            }

            giftBox.SetActive(true);
            clearReward = ClearRewardDB.ConvertToServerItems(rewardData);
        }

        void RemoveTutorialArrow()
        {
            // Finds the arrow by the instance name "Arrow", the name AddTutorialArrow spawns it
            // with.
            townStoryDialog.gameObject.RemoveChild("Arrow");
        }

        void AddTutorialArrow()
        {
            Vector3 targetPos = storyQuestList.GetItemComponent(0).transform.position;

            if (storyQuestList.GetItemComponent(0))
            {
                // Spawned as a child of the dialog, so it moves and hides with it.
                GameObject arrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/StageTutorialCanvas", "Arrow", false);
                townStoryDialog.gameObject.AttachChild(arrow, false);
                arrow.transform.position = targetPos;
                arrow.transform.localScale = Vector3.one * 0.7f;
                var arrowImageWidth = arrow.FindChildByName("Image").transform.RectTransform().rect.width * 0.7f;

                // Turned 180 degrees, then shifted right by half the row width plus half the
                // scaled image width, and down by half the row height. Example: a 400×100 row and
                // a 100-wide image (70 after the 0.7 scale) give a shift of (235, −50).
                arrow.transform.Rotate(Vector3.forward, 180f);
                var itemSize = storyQuestList.GetItemComponent(0).RectTransform().rect;
                arrow.transform.RectTransform().anchoredPosition =
                    arrow.transform.RectTransform().anchoredPosition + new Vector2(itemSize.width * 0.5f + arrowImageWidth * 0.5f, -itemSize.height * 0.5f);

                arrow.SetActive(true);
            }
        }
    }
}
