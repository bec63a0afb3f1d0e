/*
 * Runs the town's story to-do dialog: it lists the current story quests with their star costs,
 * shows episode progress and a clear-reward gift box, and carries a started quest through star
 * spending, server clearing and the follow-up story dialogs. A show request reaches ShowDialogImpl
 * through the DialogShowCall handler. ShowDialogImpl saves the player-status state, then either
 * rebuilds the list (UpdateAndOpenDialog) or, while clearedQuestId is set, animates progress and
 * appends unlocked quests (UpdateAndOpenClearedDialog); both paths end in OpenDialog.
 * CloseDialogImpl reverses what opening changed: canvas sorting order, town-canvas blocking, and
 * menu and status visibility. The managed chores gate every input handler through IsInteractable
 * while tweens, list updates or a quest clear are running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TownStoryDialogV2 : Module
    {
        /// <summary>
        /// Other modules dispatch DialogShowCall to request the dialog; DialogOpening and
        /// DialogClosed go out on open and close through the reused openingMsg and closedMsg
        /// instances.
        /// </summary>
        public class DialogShowCall : MessageBase
        {
        }

        public class DialogOpening : MessageBase
        {
        }

        public class DialogClosed : MessageBase
        {
        }

        /// <summary>
        /// canvasTr and canvas bind the same scene object: the transform is toggled active on open
        /// and close, and the Canvas's sorting order is changed while the dialog is open.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform canvasTr;

        [SceneObject("UIRoot/CustomDialogCanvas")]
        Canvas canvas;

        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        CanvasGroup backgroundCg;

        /// <summary>
        /// Only its sorting order is read, so OpenDialog can place the dialog canvas one step
        /// beneath it.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas")]
        Canvas statusCanvas;

        [Prefab("Town/TownStoryDialogV2", "UIRoot/CustomDialogCanvas", "TownStoryDialogV2")]
        RectTransform townStoryDialog;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "TodoList")]
        ListViewTownStoryV2 todoList;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/EpisodeText/Text")]
        Text episodeText;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/ChapterNameText")]
        Text chapterNameText;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/Progress/FillArea/Image")]
        RectTransform progressImageTr;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/Progress/FillArea/Text")]
        Text progressText;

        [Prefab("Town/TownStoryDialogV2", ChildPath = "EpisodeProgress/GiftBox")]
        RectTransform giftBox;
        
        /// <summary>
        /// Its active state also acts as a closability flag in IsClosable; OpenDialog hides it for
        /// episode-end reopens and the forced quest-select tutorial.
        /// </summary>
        [Prefab("Town/TownStoryDialogV2", ChildPath = "CloseButton")]
        RectTransform closeButton;

        [Injection] StarStatus starStatus;
        [Injection] StoryQuest storyQuest;
        [Injection] AdModule adModule;
        [Injection] PlayerStatus playerStatus;

        /// <summary>
        /// Also reused after an episode clear to reopen the dialog.
        /// </summary>
        public const float ENTER_TOWN_SHOW_DIALOG_DELAY = 0.5F;
        /// <summary>
        /// Bar image width at 100%; SetProgressStatus scales it linearly, so 50 gives 415 × 0.5 =
        /// 207.5.
        /// </summary>
        const float PROGRESS_BAR_IMAGE_MAX_SIZE = 415;

        DialogOpening openingMsg = new DialogOpening();
        DialogClosed closedMsg = new DialogClosed();

        /// <summary>
        /// Set from the moment a quest's row is cleared until the end of the clear flow; while it
        /// is set, ShowDialogImpl takes the cleared path, which animates progress instead of
        /// rebuilding the list.
        /// </summary>
        string clearedQuestId;
        int originalCanvasSortingOrder;
        /// <summary>
        /// Server items shown in the gift-box bubble; null whenever UpdateGiftBox finds no reward.
        /// </summary>
        List<ServerItem> clearReward;

        /// <summary>
        /// Running any of the first three chores makes IsInteractable false. progressChore is not
        /// checked there, so input can return while the bar is still counting; CloseDialogImpl
        /// cancels it.
        /// </summary>
        [Managed]
        Chore dialogTweenChore;

        [Managed]
        Chore clearQuestChore;

        [Managed]
        Chore updateListChore;

        [Managed]
        Chore progressChore;

        GameObject tutorialArrow;
        /// <summary>
        /// Restores the player-status visibility and enabled state captured by a fresh open; it is
        /// run at most once and then cleared.
        /// </summary>
        Action playerStatusRollback;

        public bool IsActive => townStoryDialog.GetActiveSelf();

        /// <summary>
        /// Never above 100 because SetProgressStatus clamps it; it is also the start point for
        /// PlayProgressAnimation.
        /// </summary>
        public int ProgressStatus { get; private set; }

        public override void OnRegistered()
        {
            // The dialog starts hidden, and the bar is primed with the current progress so a later
            // cleared-path open can compare against it.
            townStoryDialog.SetActive(false);
            SetProgressStatus(storyQuest.GetEpisodeProgress(), false);
        }

        public override void OnUnregistering()
        {
            // The rollback is dropped without being run, so status visibility changed by an open
            // dialog is not restored on unregister.
            playerStatusRollback = null;
            RemoveTutorialArrow();
        }

        /// <summary>
        /// All four close handlers share the IsClosable gate; only the close button plays a click
        /// sound.
        /// </summary>
        [Handler("CustomDialogCanvas/TownStoryDialogV2/CloseButton", ChoreScheme.SingleManaged)]
        IEnumerator Handler_CloseButton(InputAssistant.Clicked msg)
        {
            if (!IsClosable())
                yield break;

            SoundModule.PlaySound("ButtonClick");
            yield return CloseDialogImpl();
        }

        [Handler("CustomDialogCanvas/Background", ChoreScheme.SingleManaged)]
        IEnumerator Handler_Background(InputAssistant.PointerClicked msg)
        {
            if (!IsClosable())
                yield break;

            yield return CloseDialogImpl();
        }

        [Handler("CustomDialogCanvas/TownStoryDialogV2/Frame", ChoreScheme.SingleManaged)]
        IEnumerator Handler_Frame(InputAssistant.PointerClicked msg)
        {
            if (!IsClosable())
                yield break;

            yield return CloseDialogImpl();
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(BackKeyModule.CloseCostumDialogCall call)
        {
            if (!IsClosable())
                yield break;

            yield return CloseDialogImpl();
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(DialogShowCall call)
        {
            // Menu enabling is switched off for the whole show sequence, which also covers a
            // DialogShowCall dispatched directly instead of through ShowDialog.
            new TownMenu.SetEnableCall()
            {
                Tag = "TownStoryDialogV2",
                EnableStatus = MenuType.None
            }.Dispatch();

            yield return ShowDialogImpl();

            new TownMenu.SetEnableCall()
            {
                Tag = "TownStoryDialogV2",
                EnableStatus = MenuType.All
            }.Dispatch();
        }

        [Handler("CustomDialogCanvas/TownStoryDialogV2/StartStoryQuest", ChoreScheme.SingleManaged)]
        IEnumerator Handler_StartStoryQuest(InputAssistant.Clicked msg)
        {
            // Starting a quest ends the forced quest-select tutorial and removes its arrow before
            // the star check, even when the player is short on stars.
            if (!IsInteractable())
                yield break;

            new TownTutorial.FinishCall()
            {
                Kind = TownTutorial.Kind.QuestSelectForced
            }.Dispatch();

            RemoveTutorialArrow();

            var component = msg.GameObject.GetComponentInParent<ListViewTownStoryComponentV2>();
            // The cost is read back from the row's displayed label, not from quest data.
            var needStarCount = component.StarCost.text.ToInt(0);

            // If the player is short on stars, confirming the offer closes this dialog and starts
            // the current stage; cancelling leaves the dialog open.
            if (needStarCount > SyncResources.Star)
            {
                var dialog = CharacterReplacePrefabDialog.Show(
                    I18N.GetText("dialog_noStarTitle"),
                    I18N.GetText("dialog_noStarDesc"),
                    I18N.GetText("btn_startNow"),
                    "UI/NeedStarDialog",
                    "ContentImage",
                    DialogOptions.AutoClose |
                    DialogOptions.CancelWhenTouchOutside);

                yield return DialogEx.WaitForClose(dialog);

                if (!dialog.IsConfirmed)
                    yield break;

                yield return CloseDialogImpl();
                new PlayStageMenu.PlayCurrentStageCall().Dispatch();
                yield break;
            }

            // Stored in clearQuestChore so IsInteractable, and with it every other button and
            // close path, stays blocked for the whole clear flow, including the dialogs it opens.
            clearQuestChore = Chore.Execute(ProcessClearQuest(component));
            yield return clearQuestChore;
        }

        [Handler("CustomDialogCanvas/TownStoryDialogV2/WatchButton")]
        void Handler_WatchButton(InputAssistant.Clicked msg)
        {
            var component = msg.GameObject.GetComponentInParent<ListViewTownStoryComponentV2>();
            component.ClearAdTutorial();

            if (adModule.IsAvailable(AdKind.TodoList))
                adModule.Show(AdKind.TodoList);
        }

        [Handler]
        IEnumerator Handler(AdModule.WatchFinished msg)
        {
            if (msg.AdKind != AdKind.TodoList || adModule.IsAvailable(AdKind.TodoList))
                yield break;

            var index = todoList.DataSource.FindIndex(description => description.IsAdItem);
            yield return todoList.RemoveItemWithAnimation(index);
        }

        [Handler("CustomDialogCanvas/TownStoryDialogV2/GiftBox")]
        void Handler_GiftBox(InputAssistant.PointerDown msg)
        {
            // Taps are ignored while busy, while the gift box is hidden, or when there is no
            // reward to list.
            if (!IsInteractable())
                return;

            if (!giftBox.GetActiveSelf())
                return;

            if (clearReward is null || clearReward.Count == 0)
                return;

            SoundModule.PlaySound("ButtonClick");

            // The bubble is placed slightly right of and above the gift box, in world units, and
            // lists the rewards UpdateGiftBox last resolved.
            RewardBubble.Show(
                new RewardBubble.Option
                {
                    RewardItems = clearReward,
                    Style = RewardBubble.Style.Upper,
                    TipDir = RewardBubble.TipDir.Left,
                    Position = giftBox.position + new Vector3(0.015F, 0.1F),
                    Scale = 1
                }
            );
        }

        /// <summary>
        /// Bound by object name alone rather than by a dialog path, but still ignored while the
        /// dialog is busy.
        /// </summary>
        [Handler("TodoListFacebookLink")]
        void Handler_TodoListFacebookLink(InputAssistant.Clicked msg)
        {
            if (!IsInteractable())
                return;

            SoundModule.PlaySound("ButtonClick");
            GameSettingDialog.OpenOfficialFacebookUrl();
        }

        public static void ShowDialog(float delayed = 0)
        {
            // Disabling the menu here, before the delay, keeps it out of use while the show call
            // waits to be dispatched.
            new TownMenu.SetEnableCall()
            {
                Tag = "TownStoryDialogV2",
                EnableStatus = MenuType.None
            }.Dispatch();

            new DialogShowCall().DelayedDispatch(delayed);
        }

        /// <summary>
        /// Busy means a quest clear, a list update or the open/close tween is still executing; null
        /// chores count as idle.
        /// </summary>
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

        bool IsClosable()
        {
            // A dialog is closable only while it is shown, its close button is active and it is
            // not busy.
            if (!townStoryDialog.GetActiveSelf())
                return false;

            if (!closeButton.transform.GetActiveSelf())
                return false;

            if (!IsInteractable())
                return false;

            return true;
        }

        IEnumerator ShowDialogImpl(bool isEndEpisode = false)
        {
            // Status buttons are re-enabled first. If the dialog is already active, everything
            // except the new-mark reset is skipped.
            new PlayerStatus.SetEnableCall { Enable = true }.Dispatch();

            if (!townStoryDialog.GetActiveSelf())
            {
                adModule.Load(AdKind.TodoList);
                new TownMenu.SetVisibleCall()
                {
                    Tag = ToString(),
                    VisibleStatus = MenuType.None
                }.Dispatch();

                TownCanvasController.SetBlockStatus(true);

                // Visibility and enabled state are captured before only the star counter is shown,
                // so the rollback can put them back on close.
                var curStatus = playerStatus.CurVisibleStatus;
                var curEnabled = playerStatus.IsStatusButtonsEnabled();
                new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.Star }.Dispatch();

                playerStatusRollback = () =>
                {
                    new PlayerStatus.SetEnableCall() { Enable = curEnabled }.Dispatch();
                    new PlayerStatus.SetVisibleCall() { VisibleStatus = curStatus }.Dispatch();
                };

                // The trailing complete and ad rows are removed before either update path runs.
                // Both paths add them back when they still apply, so they never pile up across
                // opens.
                todoList.DataSource.RemoveAll(description => description.IsCompleteItem || description.IsAdItem);
                new CharacterViewModule.SetCharacterVisibleCall()
                {
                    Status = false,
                    Delay = 0.1f
                }.Dispatch();

                updateListChore = Chore.Execute(
                    clearedQuestId.IsNullOrEmpty()
                        ? UpdateAndOpenDialog()
                        : UpdateAndOpenClearedDialog(isEndEpisode));

                yield return updateListChore;
            }

            new StoryQuestMenu.SetNewMarkStatusCall()
            {
                IsActive = false
            }.Dispatch();
        }

        IEnumerator CloseDialogImpl(bool showTownMenu = true, bool showCharacter = true)
        {
            new PlayerStatus.SetEnableCall { Enable = true }.Dispatch();

            // Cancelling stops a running bar count, and the bar keeps whatever percentage it had
            // reached.
            Smart.Cleanup(ref progressChore);

            SoundModule.PlaySound("PopupClose", delay: 0.2f);

            if (showCharacter)
            {
                new CharacterViewModule.SetCharacterVisibleCall()
                {
                    Status = true
                }.Dispatch();
            }

            // The dialog is zoomed out before it and its canvas are deactivated, and one frame
            // passes before menus are restored.
            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomOut(townStoryDialog, backgroundCg));
            yield return dialogTweenChore;

            closeButton.SetActive(true);
            townStoryDialog.SetActive(false);
            canvasTr.SetActive(false);
            yield return WaitFor.Update();

            // When showTownMenu is false, the rollback is neither run nor cleared; it stays stored
            // until the next fresh open replaces it, and the quest-clear flow sets status
            // visibility itself.
            if (showTownMenu)
            {
                new TownMenu.SetVisibleCall()
                {
                    Tag = ToString(),
                    VisibleStatus = MenuType.All
                }.Dispatch();

                if (playerStatusRollback != null)
                {
                    playerStatusRollback();
                    playerStatusRollback = null;
                }
            }

            TownCanvasController.SetBlockStatus(false);
            // Restores the order saved by OpenDialog; closedMsg goes out last, after town-canvas
            // blocking is lifted.
            canvas.sortingOrder = originalCanvasSortingOrder;
            closedMsg.Dispatch();
        }

        IEnumerator UpdateAndOpenDialog()
        {
            // The quest state is refreshed before the headers, bar and gift box read it.
            storyQuest.UpdateQuest();
            chapterNameText.SetText(storyQuest.GetChapterText());
            episodeText.SetText(storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));

            SetProgressStatus(storyQuest.GetEpisodeProgress());
            UpdateGiftBox();

            // Rows are rebuilt from StoryStorage.CurrentQuests in their stored order, followed by
            // the optional complete row and then the optional ad row.
            todoList.DataSource.Clear();

            foreach (var questId in StoryStorage.CurrentQuests)
            {
                var quest = GameDB.QuestTable.IdMap[questId];
                var currentDescription = new ListViewTownStoryDescriptionV2
                {
                    QuestId = quest.Id,
                    QuestType = StoryQuestDB.GetQuestType(quest),
                    Name = StoryQuestDB.GetLocalizedDesc(quest),
                    StarCost = quest.Cost,
                    ClientId = quest.Client
                };

                todoList.DataSource.Add(currentDescription);
            }

            if (storyQuest.IsAllQuestCleared())
            {
                todoList.DataSource.Add(new ListViewTownStoryDescriptionV2 { IsCompleteItem = true });
            }

            if (adModule.IsAvailable(AdKind.TodoList))
            {
                todoList.DataSource.Add(new ListViewTownStoryDescriptionV2 { IsAdItem = true });
            }

            yield return OpenDialog();
        }

        IEnumerator UpdateAndOpenClearedDialog(bool isEndEpisode)
        {
            storyQuest.UpdateQuest();
            chapterNameText.SetText(storyQuest.GetChapterText());
            episodeText.SetText(storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));

            var progress = storyQuest.GetEpisodeProgress();
            // Example: with the bar at 40 and new progress at 60, no immediate set happens; the
            // dialog opens at 40 and animates to 60. Progress at or below the bar, such as 0 after
            // a new episode starts, is set before opening.
            if (progress <= ProgressStatus)
            {
                SetProgressStatus(storyQuest.GetEpisodeProgress());
            }

            UpdateGiftBox();
            // At an episode end the close button is hidden, so the dialog cannot be closed before
            // the bar fills and the dialog closes itself.
            yield return OpenDialog(isEndEpisode);

            // An episode end always fills the bar to 100. Example: going from 40 to 60 takes 20
            // steps of 0.1 game seconds, about 2 seconds.
            if (ProgressStatus < progress)
                progressChore = Chore.Execute(PlayProgressAnimation(isEndEpisode ? 100 : progress));

            if (isEndEpisode)
            {
                // Waits for the fill, then closes with the town menu left hidden, because
                // ProcessClearQuest goes on to the episode-clear dialog.
                yield return progressChore;
                yield return WaitFor.Update();

                yield return CloseDialogImpl(showTownMenu: false);
            }
            else
            {
                // Otherwise newly unlocked quests are appended with animation, possibly while the
                // bar is still counting.
                yield return AddItems();
            }

            clearedQuestId = null;
        }

        IEnumerator OpenDialog(bool hideCloseButton = false)
        {
            // Example: if the status canvas sorts at 10, this canvas becomes 9; CloseDialogImpl
            // restores the saved value.
            originalCanvasSortingOrder = canvas.sortingOrder;
            canvas.sortingOrder = statusCanvas.sortingOrder - 1;

            SoundModule.PlaySound("PopupOpen");
            canvasTr.SetActive(true);
            // The dialog is scaled to zero before activation, so it first appears at zero size and
            // ZoomIn grows it.
            townStoryDialog.localScale = Vector3.zero;
            townStoryDialog.SetActive(true);
            closeButton.SetActive(!hideCloseButton && TownTutorial.GetCurrentKind() != TownTutorial.Kind.QuestSelectForced);

            RemoveTutorialArrow();
            openingMsg.Dispatch();

            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomIn(townStoryDialog, backgroundCg));

            // The list alpha and shake are applied one frame after activation, while the zoom-in
            // is already running.
            yield return WaitFor.Update();
            todoList.SetComponentAlphaAll();
            todoList.PlayShakeAnimation();

            yield return dialogTweenChore;

            // The arrow is added only after the zoom finishes, because it is positioned from the
            // first row's start button.
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.QuestSelectForced)
            {
                AddTutorialArrow();
            }
        }

        void SetProgressStatus(int targetValue, bool silentUpdate = false)
        {
            // The text uses the clamped value, but the width uses targetValue itself.
            ProgressStatus = Math.Min(targetValue, 100);
            var sizeDeltaX = PROGRESS_BAR_IMAGE_MAX_SIZE * (targetValue / 100.0f);
            progressImageTr.sizeDelta = progressImageTr.sizeDelta.OverrideX(sizeDeltaX);
            progressText.SetText($"{ProgressStatus}%");

            // Each non-silent call dispatches a menu update, so a bar animation sends one update
            // per step.
            if (!silentUpdate)
                new StoryQuestMenu.UpdateCall().Dispatch();
        }

        void UpdateGiftBox()
        {
            int areaNumber = StoryStorage.CurrentAreaNumber;
            int dayNumber = StoryStorage.CurrentDayNumber;

            // Once the episode reads 100%, the gift box shows the reward for the chapter and
            // episode that GetPrevChapterAndEpisode reports, not the current pair.
            if (storyQuest.GetEpisodeProgress() == 100)
            {
                storyQuest.GetPrevChapterAndEpisode(out areaNumber, out dayNumber);
            }

            var reward = storyQuest.GetClearReward(areaNumber, dayNumber);

            // With no reward id or no items, the box is hidden and clearReward is nulled, which
            // also disables Handler_GiftBox.
            if (reward.Id.IsNullOrEmpty() || reward.Item is null || reward.Item.Count == 0)
            {
                giftBox.SetActive(false);
                clearReward = null;

                return;
            }

            giftBox.SetActive(true);
            clearReward = ClearRewardDB.ConvertToServerItems(reward);
        }

        IEnumerator ProcessClearQuest(ListViewTownStoryComponentV2 component)
        {
            var startButtonTr = component.StartButton.gameObject.FindChild("Image").transform;
            var starCost = component.StarCost.text.ToInt(0);
            // The star counter is given the total after the cost before the stars fly to the start
            // button's image.
            starStatus.SetTrackMode(false, SyncResources.Star - starCost);
            yield return starStatus.FlyToTarget(startButtonTr.RectTransform(), starCost);

            yield return PlayBounceAnimation(component.StartButton.RectTransform());

            // Set before the row is removed and the dialog closes, so the episode-end reopen below
            // takes the cleared path.
            clearedQuestId = component.QuestId;
            yield return ClearItem(component);
            // Closes without restoring the town menu or the character; both are restored near the
            // end of this flow.
            yield return CloseDialogImpl(showTownMenu: false, showCharacter: false);

            new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.None }.Dispatch();

            // The server-side clear waits until the row animation and close have finished.
            yield return storyQuest.ClearQuest(clearedQuestId, starCost);

            if (storyQuest.IsChapterFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowChapterStartDialog();
            }

            // Clearing an episode's first quest shows the episode start dialog instead of updating
            // the bar here; any other clear moves the bar to the new progress.
            if (storyQuest.IsEpisodeFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowEpisodeStartDialog();
            }
            else
            {
                SetProgressStatus(storyQuest.GetEpisodeProgress());
            }

            var isEpisodeCleared = storyQuest.IsCurrentEpisodeCleared();
            var isChapterCleared = storyQuest.IsCurrentChapterCleared();
            // Read before ShowDialogImpl moves the story on to the next chapter.
            var clearedChapterNumber = StoryStorage.CurrentAreaNumber;

            if (isEpisodeCleared)
            {
                var chapterNumber = StoryStorage.CurrentAreaNumber;
                var episodeNumber = StoryStorage.CurrentDayNumber;
                // The reward is looked up before the reopen and passed to the episode-clear dialog
                // once the reopened dialog has closed itself.
                var clearRewardData = storyQuest.GetClearReward(chapterNumber, episodeNumber);

                // clearedQuestId is still set, so this reopen fills the bar to 100, hides the
                // close button and closes by itself.
                yield return ShowDialogImpl(isEndEpisode: true);
                yield return storyQuest.ShowEpisodeClearDialog(clearRewardData);
            }

            if (isChapterCleared)
            {
                yield return storyQuest.ShowChapterClearDialog(clearedChapterNumber);
            }
            else
            {
                // Without a chapter clear, any running screen transition is switched off here.
                if (TransitionManager.OnTransition)
                    TransitionManager.TransitionOff();
            }

            // The evaluation key uses the area number as it stands at this point.
            yield return TownPopupSequenceModule.ShowEvaluationDialog($"StoryCleared_{StoryStorage.CurrentAreaNumber}");

            if (isChapterCleared)
                yield return WaitFor.GameSeconds(0.3f);

            // Only the episode-end reopen above takes the cleared-quest path; the quests unlocked
            // below are taken into the current quests at once, so the next open rebuilds the list.
            clearedQuestId = null;
            yield return storyQuest.UpdateUnlockableQuest();
            new CharacterViewModule.SetCharacterVisibleCall()
            {
                Status = true,
                Immediately = true,
            }.Dispatch();

            // After a chapter clear the town menu stays hidden here.
            if (!isChapterCleared)
            {
                new TownMenu.SetVisibleCall()
                {
                    Tag = ToString(),
                    VisibleStatus = MenuType.All
                }.Dispatch();
            }

            if (!TownTutorial.IsForcedTutorial())
            {
                new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.Default }.Dispatch();
            }

            // After an episode clear the dialog opens again on its own after the standard delay,
            // this time through the rebuild path, because clearedQuestId is now null.
            if (isEpisodeCleared)
            {
                ShowDialog(ENTER_TOWN_SHOW_DIALOG_DELAY);
            }
        }

        IEnumerator AddItems()
        {
            var descriptions = new List<ListViewTownStoryDescriptionV2>();
            // Only quests in NewUnlockableQuests are appended; existing rows are kept, and nothing
            // is animated when no rows result.
            foreach (var quest in storyQuest.NewUnlockableQuests)
            {
                descriptions.Add(new ListViewTownStoryDescriptionV2
                {
                    QuestId = quest.Id,
                    QuestType = StoryQuestDB.GetQuestType(quest),
                    Name = StoryQuestDB.GetLocalizedDesc(quest),
                    StarCost = quest.Cost,
                    ClientId = quest.Client
                });
            }

            if (storyQuest.IsAllQuestCleared())
            {
                descriptions.Add(new ListViewTownStoryDescriptionV2 { IsCompleteItem = true });
            }

            if (adModule.IsAvailable(AdKind.TodoList))
            {
                descriptions.Add(new ListViewTownStoryDescriptionV2 { IsAdItem = true });
            }

            if (descriptions.Count > 0)
            {
                SoundModule.PlaySound("QuestTabletAppear");
                yield return todoList.AddItemWithAnimation(descriptions);
            }
        }

        IEnumerator ClearItem(ListViewTownStoryComponentV2 component)
        {
            SoundModule.PlaySound("QuestComplete");

            // The same row index is used for the check mark and then for the removal.
            yield return todoList.PlayCheckAnimation(component.Index);
            yield return todoList.RemoveItemWithAnimation(component.Index);
        }

        IEnumerator PlayProgressAnimation(int targetValue)
        {
            while (ProgressStatus < targetValue)
            {
                // The progress sound is started again whenever it has stopped, so it carries on
                // through long fills.
                if (!SoundModule.IsPlaying("QuestProgress"))
                    SoundModule.PlaySound("QuestProgress");

                SetProgressStatus(Math.Min(ProgressStatus + 1, targetValue));
                yield return WaitFor.GameSeconds(0.1f);
            }

            // The end sound plays and the exact target is set even when no step ran because the
            // bar was already at or above it.
            SoundModule.PlaySound("QuestProgressEnd");
            SetProgressStatus(targetValue);
        }

        IEnumerator PlayBounceAnimation(RectTransform tr)
        {
            var animator = tr.GetComponent<Animator>();
            // The Animator is disabled during the tween so it cannot overwrite the scale, and it
            // is re-enabled afterwards.
            if (animator != null)
                animator.enabled = false;

            var originalScale = tr.localScale;
            yield return TweenAnimation.Play(
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    Tr = tr,
                    ScaleFrom = originalScale,
                    ScaleTo = originalScale * 1.2f,
                    Duration = 0.175f
                });

            // The second tween starts from the scale reached by the first one and returns to the
            // captured scale; each half takes 0.175 seconds.
            yield return TweenAnimation.Play(
                new TweenAnimation.Data
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    Tr = tr,
                    ScaleFrom = tr.localScale,
                    ScaleTo = originalScale,
                    Duration = 0.175f
                });

            if (animator != null)
                animator.enabled = true;
        }

        void RemoveTutorialArrow()
        {
            Smart.Cleanup(ref tutorialArrow);
        }

        void AddTutorialArrow()
        {
            const string RESOURCE_PATH = "UI/TutorialArrow";
            const string HARD_CODING_PARENT_PATH = "UIRoot/StageTutorialCanvas";

            // The arrow is spawned under the stage tutorial canvas, then attached beneath the
            // dialog so it moves and hides with it.
            tutorialArrow = PrefabPool.Spawn(RESOURCE_PATH, HARD_CODING_PARENT_PATH, "Arrow");
            townStoryDialog.gameObject.AttachChild(tutorialArrow);

            var arrowImageTr = tutorialArrow.FindChildByName("Image").transform;
            // Example: with a 100-wide arrow image and a 200-wide start button, the arrow sits 100
            // + 35 = 135 units to the right of the button centre and 5 units lower.
            var widthOffset = arrowImageTr.RectTransform().rect.width * 0.7f;
            var startButtonTr = todoList.GetItemComponent(0).StartButton.transform;
            var startButtonPos = startButtonTr.position;
            var startButtonRect = startButtonTr.RectTransform().rect;

            tutorialArrow.transform.position = startButtonPos;
            tutorialArrow.transform.RectTransform().anchoredPosition += new Vector2(
                startButtonRect.width * 0.5f + widthOffset * 0.5f,
                -5f);

            tutorialArrow.transform.localScale = Vector3.one * 0.9f;
            // The arrow is scaled to 0.9 and flipped half a turn about the screen axis before it
            // is shown.
            tutorialArrow.transform.Rotate(Vector3.forward, 180f);

            tutorialArrow.SetActive(true);
        }
    }
}
