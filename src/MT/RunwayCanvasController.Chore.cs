/*
 * Runs the two screenshot modes of the runway canvas. RegisterChore builds reusable slide and fade
 * tweens once for the button bars, the detail menu and the overlay. Each mode resets and executes
 * those tweens around an input loop. The default mode hides the wardrobe and centres the runway,
 * then lets the player open detail menus, zoom, switch camera and capture until exit, when it
 * restores the background, the wardrobe position and the wardrobe UI. The cutscene mode offers
 * only capture, exit and cycling the logo corner. Both keep a random dress-room animation looping
 * in animationChore, set screenshotModeType (which PlayChangeFx reads) and reply to their request
 * before tearing the UI down.
 */
using System;
using System.Collections;
using DG.Tweening;
using DictionaryMap;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Melvezo;
using MT.Model;
using Random = UnityEngine.Random;

#pragma warning disable 0649

namespace MT
{
    public partial class RunwayCanvasController : Module
    {
        /// <summary>
        /// None is 0, so an unassigned field starts as None. Default is 1 and Cutscene is 2.
        /// Wardrobe is assigned Default, so it is an alias with value 1, and any switch or
        /// comparison on Default also matches Wardrobe.
        /// </summary>
        public enum ScreenshotModeType
        {
            None = 0,
            Default,
            Cutscene,
            Wardrobe = Default,
        }

        /// <summary>
        /// RegisterDetailMenu creates and initializes these menus. InitializeScreenshotUI sets them
        /// up for the default mode, and SetActiveDetailMenu keeps only one of them visible at a
        /// time.
        /// </summary>
        [Managed] BackgroundDetailMenu backgroundDetailMenu;
        [Managed] AnimationDetailMenu animationDetailMenu;
        [Managed] ExtraCharacterDetailMenu extraCharacterDetailMenu;
        [Managed] LogoDetailMenu logoDetailMenu;

        /// <summary>
        /// RegisterChore builds each chore once. Callers call Reset before Execute or WaitFor.Chore
        /// so the same tween replays from its From value. Show slides take 0.8 s and hide slides
        /// take 0.6 s.
        /// </summary>
        [Managed] Chore showDefaultLeftButtonsChore;
        [Managed] Chore hideDefaultLeftButtonsChore;
        [Managed] Chore showDefaultRightButtonsChore;
        [Managed] Chore hideDefaultRightButtonsChore;
        [Managed] Chore showDetailMenuChore;
        [Managed] Chore hideDetailMenuChore;
        [Managed] Chore showCutsceneLeftButtonsChore;
        [Managed] Chore hideCutsceneLeftButtonsChore;
        [Managed] Chore showCutsceneRightButtonsChore;
        [Managed] Chore hideCutsceneRightButtonsChore;
        [Managed] Chore showOverlayChore;
        [Managed] Chore hideOverlayChore;
        /// <summary>
        /// Holds the looping animation coroutine started by the screenshot modes and the
        /// repeat-animation call handlers. It is passed to Smart.Cleanup before the idle animation
        /// is played again or before a new loop is assigned by a call handler.
        /// </summary>
        [Managed] Chore animationChore;

        /// <summary>
        /// AddTutorial spawns this arrow and RemoveTutorial clears it. AddTutorial cleans it up
        /// first, so at most one arrow is kept here.
        /// </summary>
        GameObject tutorialArrow;
        
        /// <summary>
        /// Must run before InitializeScreenshotUI or SetActiveDetailMenu, because both dereference
        /// these menus. The extra-character menu is handed extraCharacterAnimation, which
        /// OnRegistered initializes before calling this.
        /// </summary>
        void RegisterDetailMenu()
        {
            backgroundDetailMenu = new BackgroundDetailMenu();
            animationDetailMenu = new AnimationDetailMenu();
            extraCharacterDetailMenu = new ExtraCharacterDetailMenu();
            logoDetailMenu = new LogoDetailMenu();
            
            backgroundDetailMenu.Initialize();
            animationDetailMenu.Initialize();
            extraCharacterDetailMenu.Initialize(extraCharacterAnimation);
            logoDetailMenu.Initialize();
        }
        
        /// <summary>
        /// OnRegistered has already deactivated the canvas, so this switches it on while the layout
        /// values below are read and restores the previous active state at the end. Every tween's
        /// From and To are captured now from the current anchoredPosition, with only X replaced, so
        /// the Y in use at registration is kept for good.
        /// </summary>
        void RegisterChore()
        {
            var existState = canvasTr.GetActiveSelf();
            canvasTr.SetActive(true);
            
            // Half of the screen width left over beside a square of screen height, converted to
            // canvas units. For example, on a 1920x1080 screen with scale factor 1.5 this gives
            // (1920-1080)*0.5/1.5 = 280. Each letterbox is 280 wide and the buttons settle at 140,
            // the letterbox's middle. On a screen taller than it is wide, the result is negative.
            letterBoxWidth = (Screen.width - Screen.height) * 0.5f / canvas.scaleFactor;
            
            // The left bar slides in from x = -275 to the middle of the left letterbox. The hide
            // chore below runs the same path in reverse.
            showDefaultLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = defaultLeftButtonsTr,
                AnchoredPositionFrom = defaultLeftButtonsTr.anchoredPosition.OverrideX(-275f),
                AnchoredPositionTo = defaultLeftButtonsTr.anchoredPosition.OverrideX(letterBoxWidth * 0.5f),
                Duration = 0.8f,
            });

            hideDefaultLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = defaultLeftButtonsTr,
                AnchoredPositionFrom = defaultLeftButtonsTr.anchoredPosition.OverrideX(letterBoxWidth * 0.5f),
                AnchoredPositionTo = defaultLeftButtonsTr.anchoredPosition.OverrideX(-275f),
                Duration = 0.6f,
            });
            
            // Mirror of the left bar with the signs flipped: from x = 275 to -letterBoxWidth/2.
            showDefaultRightButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = defaultRightButtonsTr,
                AnchoredPositionFrom = defaultRightButtonsTr.anchoredPosition.OverrideX(275f),
                AnchoredPositionTo = defaultRightButtonsTr.anchoredPosition.OverrideX(-letterBoxWidth * 0.5f),
                Duration = 0.8f,
            });
            
            hideDefaultRightButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = defaultRightButtonsTr,
                AnchoredPositionFrom = defaultRightButtonsTr.anchoredPosition.OverrideX(-letterBoxWidth * 0.5f),
                AnchoredPositionTo = defaultRightButtonsTr.anchoredPosition.OverrideX(275f),
                Duration = 0.6f,
            });
            
            // The detail menu uses the same x positions as the right buttons. ShowDetailMenu and
            // HideDetailMenu therefore swap one panel for the other in the same slot.
            showDetailMenuChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = detailMenuTr,
                AnchoredPositionFrom = detailMenuTr.anchoredPosition.OverrideX(275f),
                AnchoredPositionTo = detailMenuTr.anchoredPosition.OverrideX(-letterBoxWidth * 0.5f),
                Duration = 0.8f,
            });

            hideDetailMenuChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = detailMenuTr,
                AnchoredPositionFrom = detailMenuTr.anchoredPosition.OverrideX(-letterBoxWidth * 0.5f),
                AnchoredPositionTo = detailMenuTr.anchoredPosition.OverrideX(275f),
                Duration = 0.6f,
            });

            // Cutscene bars slide 400 units out to their own side and return to x = 0, with no
            // letterbox offset. Cutscene mode does not resize the letterboxes.
            showCutsceneLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = cutsceneLeftButtonsTr,
                AnchoredPositionFrom = cutsceneLeftButtonsTr.anchoredPosition.OverrideX(-400f),
                AnchoredPositionTo = cutsceneLeftButtonsTr.anchoredPosition.OverrideX(0f),
                Duration = 0.8f,
            });

            hideCutsceneLeftButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = cutsceneLeftButtonsTr,
                AnchoredPositionFrom = cutsceneLeftButtonsTr.anchoredPosition.OverrideX(0f),
                AnchoredPositionTo = cutsceneLeftButtonsTr.anchoredPosition.OverrideX(-400f),
                Duration = 0.6f,
            });
            
            showCutsceneRightButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = cutsceneRightButtonsTr,
                AnchoredPositionFrom = cutsceneRightButtonsTr.anchoredPosition.OverrideX(400f),
                AnchoredPositionTo = cutsceneRightButtonsTr.anchoredPosition.OverrideX(0f),
                Duration = 0.8f,
            });
            
            hideCutsceneRightButtonsChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = cutsceneRightButtonsTr,
                AnchoredPositionFrom = cutsceneRightButtonsTr.anchoredPosition.OverrideX(0f),
                AnchoredPositionTo = cutsceneRightButtonsTr.anchoredPosition.OverrideX(400f),
                Duration = 0.6f,
            });

            // The overlay fades through its CanvasGroup alpha instead of moving. Show and hide
            // both take 0.6 s.
            showOverlayChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoOut,
                CanvasGroup = overlayGroup,
                AlphaFrom = 0f,
                AlphaTo = 1f,
                Duration = 0.6f,
            });
            
            hideOverlayChore = Chore.Create(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoOut,
                CanvasGroup = overlayGroup,
                AlphaFrom = 1f,
                AlphaTo = 0f,
                Duration = 0.6f,
            });
            
            canvasTr.SetActive(existState);
        }
        
        /// <summary>
        /// The indexer lookup and SpineDB.GetRow resolve the spine row for this character before
        /// anything changes. The row is applied to SpineCharacter, then the wardrobe module updates
        /// the character's parts on top of it, and the dress-room idle plays last.
        /// </summary>
        void SetCharacter(string characterId)
        {
            var characterRow = GameDB.CharacterTable[characterId];
            var spineRow = SpineDB.GetRow(characterRow.Spine);

            SelectedCharacterId = characterId;

            SpineRowEx.ApplyRow(SpineCharacter, spineRow);
            wardrobeModule.UpdateCharacterParts(characterId, SpineCharacter);
            animation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom, false);
        }

        /// <summary>
        /// Pins the logo into a corner by giving the anchors and the pivot the same normalized
        /// point and zeroing the offset. LeftDown maps to (0,0), LeftUp to (0,1), RightDown to
        /// (1,0), and any other value falls through to (1,1), the top-right corner.
        /// </summary>
        void SetLogo(LogoDetailMenu.LogoType logoType)
        {
            Vector2 xyAlign = Vector2.zero;
            xyAlign.x = logoType == LogoDetailMenu.LogoType.LeftDown || logoType == LogoDetailMenu.LogoType.LeftUp ? 0f : 1f;
            xyAlign.y = logoType == LogoDetailMenu.LogoType.LeftDown || logoType == LogoDetailMenu.LogoType.RightDown ? 0f : 1f;
            logoTr.anchorMin = xyAlign;
            logoTr.anchorMax = xyAlign;
            logoTr.pivot = xyAlign;
            logoTr.anchoredPosition = Vector2.zero;
            logoTr.SetActive(true);
        }

        /// <summary>
        /// Never exits on its own and ends only when the chore running it is cleaned up. Each pass
        /// fires the change effect, starts a random clip from the group, and waits for that
        /// animation's AnimationCompleted message before the next pass.
        /// </summary>
        IEnumerator PlayRandomAnimationRepeatedly(CharacterAnimation.AnimGroup animGroup)
        {
            while (true)
            {
                PlayChangeFx();

                animation.PlayRandom(animGroup, false);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            }
        }
        
        /// <summary>
        /// Same loop as PlayRandomAnimationRepeatedly, but replays one fixed animation type.
        /// </summary>
        IEnumerator PlayAnimationRepeatedly(CharacterAnimation.AnimType animType)
        {
            while (true)
            {
                PlayChangeFx();

                animation.Play(animType, false);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            }
        }

        /// <summary>
        /// In default screenshot mode with any background other than "Runway", the effect is
        /// switched off instead of played. Otherwise an already active effect is restarted with
        /// Play, and an inactive one is only activated.
        /// </summary>
        void PlayChangeFx()
        {
            if (screenshotModeType == ScreenshotModeType.Default && backgroundDetailMenu.SelectedBackground != "Runway")
            {
                changeFx.SetActive(false);
                return;
            }

            if (changeFx.GetActiveSelf())
            {
                changeFx.Play();
            }
            else
            {
                changeFx.SetActive(true);
            }
        }

        /// <summary>
        /// screenshotModeTr is activated for any type, but only Default and Cutscene configure
        /// anything else. Default resets the zoom icon to plus (not zoomed) and sets
        /// detailMenuActiveStatus to false, so the right buttons, not the detail menu, count as the
        /// visible right-hand panel.
        /// </summary>
        void InitializeScreenshotUI(ScreenshotModeType type)
        {
            screenshotModeTr.SetActive(true);
            switch (type)
            {
                case ScreenshotModeType.Default:
                    defaultMenuTr.SetActive(true);
                    cutsceneMenuTr.SetActive(false);

                    // The letterboxes take the width computed in RegisterChore, which the default
                    // bars also use as their resting offset.
                    leftLetterBoxTr.sizeDelta = leftLetterBoxTr.sizeDelta.OverrideX(letterBoxWidth);
                    rightLetterBoxTr.sizeDelta = rightLetterBoxTr.sizeDelta.OverrideX(letterBoxWidth);

                    zoomPlusImageTr.SetActive(true);
                    zoomMinusImageTr.SetActive(false);

                    leftOverlayBackgroundTr.SetActive(false);
                    rightOverlayBackgroundTr.SetActive(false);

                    backgroundDetailMenu.SetupMenu();
                    animationDetailMenu.SetupMenu();
                    extraCharacterDetailMenu.SetupMenu();
                    logoDetailMenu.SetupMenu();

                    detailMenuActiveStatus = false;
                    break;

                case ScreenshotModeType.Cutscene:
                    defaultMenuTr.SetActive(false);
                    cutsceneMenuTr.SetActive(true);

                    leftOverlayBackgroundTr.SetActive(true);
                    rightOverlayBackgroundTr.SetActive(true);

                    // Bottom-left matches the starting currentLogoType in CutsceneScreenshotMode,
                    // so logo cycling begins from the corner already shown.
                    SetLogo(LogoDetailMenu.LogoType.LeftDown);
                    backgroundDetailMenu.HideCameraButton();
                    break;
            }
        }

        /// <summary>
        /// Refreshes the chosen menu's list, then shows only that menu's MenuTr and hides the other
        /// three. An unknown type throws before any visibility changes.
        /// </summary>
        void SetActiveDetailMenu(ScreenshotDetailMenu.DetailMenuType type)
        {
            switch (type)
            {
                case ScreenshotDetailMenu.DetailMenuType.Background:
                    backgroundDetailMenu.UpdateListItems(true);
                    break;
                case ScreenshotDetailMenu.DetailMenuType.Animation:
                    animationDetailMenu.UpdateListItems(true);
                    break; 
                case ScreenshotDetailMenu.DetailMenuType.ExtraCharacter:
                    extraCharacterDetailMenu.UpdateListItems(true);
                    break;
                case ScreenshotDetailMenu.DetailMenuType.Logo:
                    logoDetailMenu.UpdateListItems(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            
            backgroundDetailMenu.MenuTr.SetActive(type == ScreenshotDetailMenu.DetailMenuType.Background);
            animationDetailMenu.MenuTr.SetActive(type == ScreenshotDetailMenu.DetailMenuType.Animation);
            extraCharacterDetailMenu.MenuTr.SetActive(type == ScreenshotDetailMenu.DetailMenuType.ExtraCharacter);
            logoDetailMenu.MenuTr.SetActive(type == ScreenshotDetailMenu.DetailMenuType.Logo);
        }

        /// <summary>
        /// Slides the right buttons out, waits 0.1 game seconds, then waits on the detail menu
        /// slide. The flag is set only after that wait, so a tap on the screenshot area during the
        /// slide-in is ignored by Handler_ScreenshotMode.
        /// </summary>
        IEnumerator ShowDetailMenu()
        {
            hideDefaultRightButtonsChore.Reset();
            showDetailMenuChore.Reset();
            hideDefaultRightButtonsChore.Execute();

            yield return WaitFor.GameSeconds(0.1f);
            
            yield return WaitFor.Chore(showDetailMenuChore);

            detailMenuActiveStatus = true;
        }

        /// <summary>
        /// The flag is cleared before the hide starts, so further taps on the screenshot area are
        /// ignored while it runs. It also means a capture taken meanwhile restores the right
        /// buttons, not the menu.
        /// </summary>
        IEnumerator HideDetailMenu()
        {
            detailMenuActiveStatus = false;
            hideDetailMenuChore.Reset();
            showDefaultRightButtonsChore.Reset();
            hideDetailMenuChore.Execute();
            
            yield return WaitFor.GameSeconds(0.1f);

            yield return WaitFor.Chore(showDefaultRightButtonsChore);
        }

        /// <summary>
        /// Runs under the Focus transition on both entry and exit. Entry hides the wardrobe and
        /// snaps the runway to the origin with Interval 0, so MoveRequest applies the position at
        /// once with its default zoom of 1.
        /// </summary>
        IEnumerator DefaultScreenshotMode(ScreenshotModeReqeust req)
        {
            yield return TransitionManager.TransitionOn(TransitionType.Focus);

            new WardrobeCanvasController.HideCall{Immediately = true}.Dispatch();
            new MoveRequest
            {
                TargetPosition = Vector2.zero,
                Interval = 0f,
            }.Request();
          
            InitializeScreenshotUI(ScreenshotModeType.Default);
            screenshotModeType = ScreenshotModeType.Default;

            // hideDetailMenuChore runs here with the show chores to park the detail menu
            // off-screen at x = 275, since the right buttons occupy that slot first.
            showOverlayChore.Reset();
            showDefaultLeftButtonsChore.Reset();
            showDefaultRightButtonsChore.Reset();
            hideDetailMenuChore.Reset();

            showOverlayChore.Execute();
            showDefaultLeftButtonsChore.Execute();
            showDefaultRightButtonsChore.Execute();
            hideDetailMenuChore.Execute();
            
            // The loop is started before TransitionOff, so the character is already animating when
            // the scene is revealed.
            animationChore = Chore.Execute(PlayRandomAnimationRepeatedly(CharacterAnimation.AnimGroup.DressRoom));
            
            TransitionManager.TransitionOff();

            bool stayMode = true;
            while (stayMode)
            {
                // New waiters are created on every pass. When WaitFor.Any returns, only the first
                // triggered one in the if chain below is handled.
                var screenshotButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ScreenshotButton");
                var exitButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ExitButton");
                var logoButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/LogoButton");
                var zoomButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ZoomButton");
                var cameraButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/CameraButton");
                var backgroundButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/BackgroundButton");
                var animationButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/AnimationButton");
                var extraCharacterButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ExtraCharacterButton");
                var backKeyDowned = WaitFor.Message<BackKeyModule.ExitScreenshotModeCall>(null);
                yield return WaitFor.Any(screenshotButtonClicked, exitButtonClicked, logoButtonClicked, zoomButtonClicked, cameraButtonClicked,
                    backgroundButtonClicked, animationButtonClicked, extraCharacterButtonClicked, backKeyDowned);

                if (screenshotButtonClicked.IsTriggered)
                {
                    // All button panels are hidden so the capture does not include them. The
                    // camera button's visibility is remembered so it can be restored only if it
                    // was showing.
                    defaultLeftButtonsTr.SetActive(false);
                    defaultRightButtonsTr.SetActive(false);
                    detailMenuTr.SetActive(false);

                    var camButtonStatus = backgroundDetailMenu.GetCameraButtonStatus();
                    if (camButtonStatus)
                    {
                        backgroundDetailMenu.HideCameraButton();
                    }

                    SoundModule.PlaySound("TakeScreenshot", 1f, 0f);
                    // A 0.1 s white fade flashes first. The capture starts after the fade's Ended
                    // message, and the UI returns only after Finished plus another 0.1 s.
                    TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);
                    yield return WaitFor.Message<TransitionModule.Ended>(null);
                    ScreenshotModule.CaptureAndPreview(I18N.GetText("desc_wardrobeScreenshotShareDesc"));
                    yield return WaitFor.Message<ScreenshotModule.Finished>(null);
                    yield return WaitFor.Seconds(0.1f);
                    
                    defaultLeftButtonsTr.SetActive(true);
                    defaultRightButtonsTr.SetActive(true);
                    detailMenuTr.SetActive(true);

                    if (camButtonStatus)
                    {
                        backgroundDetailMenu.ShowCameraButton();
                    }
                    
                    // detailMenuActiveStatus decides which right-hand panel slides back: the
                    // detail menu or the right buttons.
                    if (detailMenuActiveStatus)
                    {
                        showDetailMenuChore.Reset();
                        showDetailMenuChore.Execute();
                    }
                    else
                    {
                        showDefaultRightButtonsChore.Reset();
                        showDefaultRightButtonsChore.Execute();
                    }
                    
                    // Waiting on the left bar's slide keeps the loop from creating new waiters
                    // until the bars are back.
                    showDefaultLeftButtonsChore.Reset();
                    yield return WaitFor.Chore(showDefaultLeftButtonsChore);
                }
                else if (exitButtonClicked.IsTriggered || backKeyDowned.IsTriggered)
                {
                    stayMode = false;
                }
                else if (zoomButtonClicked.IsTriggered)
                {
                    // Passes the plus icon's current state. A visible plus means "not zoomed, so
                    // zoom in", which always satisfies the match check in ZoomCanvasForScreenshot,
                    // so each click toggles the zoom.
                    ZoomCanvasForScreenshot(zoomPlusImageTr.GetActiveSelf());
                }
                else if (cameraButtonClicked.IsTriggered)
                {
                    backgroundDetailMenu.SwitchCamera();
                }
                else if (backgroundButtonClicked.IsTriggered)
                {
                    // Each detail button fills and selects its menu, then waits for the slide-in
                    // before the loop reads input again.
                    SetActiveDetailMenu(ScreenshotDetailMenu.DetailMenuType.Background);
                    yield return ShowDetailMenu();
                }
                else if (animationButtonClicked.IsTriggered)
                {
                    SetActiveDetailMenu(ScreenshotDetailMenu.DetailMenuType.Animation);
                    yield return ShowDetailMenu();
                } 
                else if (extraCharacterButtonClicked.IsTriggered)
                {
                    SetActiveDetailMenu(ScreenshotDetailMenu.DetailMenuType.ExtraCharacter);
                    yield return ShowDetailMenu();
                }
                else if (logoButtonClicked.IsTriggered)
                {
                    SetActiveDetailMenu(ScreenshotDetailMenu.DetailMenuType.Logo);
                    yield return ShowDetailMenu();
                }
            }

            // Teardown starts under the Focus transition. The extra character is set to "none" and
            // the "Runway" background is restored and awaited before the runway moves.
            yield return TransitionManager.TransitionOn(TransitionType.Focus);

            extraCharacterDetailMenu.ChangeExtraCharacter("none");
            yield return backgroundDetailMenu.ChangeBackground("Runway", true, true);

            // The request is replied to before the hide tweens start, so the requester resumes
            // while the panels are still leaving.
            Smart.Cleanup(ref animationChore);
            animation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom, false);
            req.Reply();
            
            // The hide tweens are started but not awaited, and screenshotModeTr is deactivated
            // right after them.
            hideOverlayChore.Reset();
            hideDefaultLeftButtonsChore.Reset();
            hideDefaultRightButtonsChore.Reset();
            hideDetailMenuChore.Reset();
            hideOverlayChore.Execute();
            hideDefaultLeftButtonsChore.Execute();
            hideDefaultRightButtonsChore.Execute();
            hideDetailMenuChore.Execute();

            screenshotModeTr.SetActive(false);
            screenshotModeType = ScreenshotModeType.None;
            
            // Snaps the runway back to the wardrobe x position, and TargetZoom 1 undoes any
            // screenshot zoom.
            new MoveRequest
            {
                TargetPosition = new Vector2(WARDROBE_MODE_CANVAS_X_POSITION, 0f),
                TargetZoom = 1f,
                Interval = 0f,
            }.Request();

            new WardrobeCanvasController.ShowCall {Immediately = true}.Dispatch();
            
            TransitionManager.TransitionOff();
        }

        /// <summary>
        /// The request handler calls this with skipMove left at true, so no move happens. When it
        /// is false, the runway eases to the origin over 0.2 s with CubicOut both before entering
        /// and after leaving.
        /// </summary>
        IEnumerator CutsceneScreenshotMode(ScreenshotModeReqeust req, bool skipMove = true)
        {
            if (skipMove == false)
            {
                yield return WaitFor.Reply(new MoveRequest
                {
                    TargetPosition = Vector2.zero,
                    Interval = 0.2f,
                    Easing = Easing.Equation.CubicOut,
                });
            }

            InitializeScreenshotUI(ScreenshotModeType.Cutscene);
            screenshotModeType = ScreenshotModeType.Cutscene;

            // The overlay and left bar are started without waiting, while the right bar's slide is
            // waited on, so input is read only once it has arrived.
            showCutsceneLeftButtonsChore.Reset();
            showCutsceneRightButtonsChore.Reset();
            showOverlayChore.Reset();
            showOverlayChore.Execute();
            showCutsceneLeftButtonsChore.Execute();
            yield return WaitFor.Chore(showCutsceneRightButtonsChore);
            
            animationChore = Chore.Execute(PlayRandomAnimationRepeatedly(CharacterAnimation.AnimGroup.DressRoom));
            
            LogoDetailMenu.LogoType currentLogoType = LogoDetailMenu.LogoType.LeftDown;
            
            bool stayMode = true;
            while (stayMode)
            {
                var screenshotButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ScreenshotButton");
                var exitButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/ExitButton");
                var logoButtonClicked = WaitFor.Message<InputAssistant.Clicked>("RunwayCanvas/LogoButton");
                var backKeyDowned = WaitFor.Message<BackKeyModule.ExitScreenshotModeCall>(null);
                yield return WaitFor.Any(screenshotButtonClicked, exitButtonClicked, logoButtonClicked, backKeyDowned);

                if (screenshotButtonClicked.IsTriggered)
                {
                    cutsceneLeftButtonsTr.SetActive(false);
                    cutsceneRightButtonsTr.SetActive(false);

                    SoundModule.PlaySound("TakeScreenshot", 1f, 0f);
                    TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);
                    yield return WaitFor.Message<TransitionModule.Ended>(null);
                    ScreenshotModule.CaptureAndPreview(I18N.GetText("desc_newCostumeScreenshotShareDesc"));
                    yield return WaitFor.Message<ScreenshotModule.Finished>(null);
                    yield return WaitFor.Seconds(0.1f);
                    
                    cutsceneLeftButtonsTr.SetActive(true);
                    cutsceneRightButtonsTr.SetActive(true);
                    showCutsceneLeftButtonsChore.Reset();
                    showCutsceneRightButtonsChore.Reset();
                    showCutsceneLeftButtonsChore.Execute();
                    yield return WaitFor.Chore(showCutsceneRightButtonsChore);
                }
                else if (exitButtonClicked.IsTriggered || backKeyDowned.IsTriggered)
                {
                    // Leaving during the SelectClothesExit tutorial step reports that step as
                    // finished and removes the arrow.
                    if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectClothesExit)
                    {
                        RemoveTutorial();
                    }
                    
                    stayMode = false;
                }
                else if (logoButtonClicked.IsTriggered)
                {
                    // Advances the corner index through RotateInc with a bound of 4, then shows
                    // the logo at the new corner.
                    currentLogoType = (LogoDetailMenu.LogoType)((int)currentLogoType).RotateInc(4);
                    SetLogo(currentLogoType);
                }
            }
            
            // Unlike the default mode, this waits for the right bar's hide slide before
            // deactivating screenshotModeTr.
            Smart.Cleanup(ref animationChore);
            animation.PlayIdle(CharacterAnimation.IdleAnimType.DressRoom, false);
            req.Reply();
            hideCutsceneLeftButtonsChore.Reset();
            hideCutsceneRightButtonsChore.Reset();
            hideOverlayChore.Reset();
            hideOverlayChore.Execute();
            hideCutsceneLeftButtonsChore.Execute();
            yield return WaitFor.Chore(hideCutsceneRightButtonsChore);
            screenshotModeTr.SetActive(false);
            screenshotModeType = ScreenshotModeType.None;

            if (skipMove == false)
            {
                yield return WaitFor.Reply(new MoveRequest
                {
                    TargetPosition = Vector2.zero,
                    Interval = 0.2f,
                    Easing = Easing.Equation.CubicOut,
                });
            }
        }

        /// <summary>
        /// Unless forced, a request is ignored when it does not match the icon: zoom in is accepted
        /// only while the plus icon is active, and zoom out only while it is not. The icons are
        /// swapped before the move is requested, so the next click reverses the zoom.
        /// </summary>
        void ZoomCanvasForScreenshot(bool zoomIn, bool forced = false)
        {
            if (forced == false && zoomIn != zoomPlusImageTr.GetActiveSelf())
            {
                return;
            }

            if (zoomIn)
            {
                SoundModule.PlaySound("CameraZoomIn", 1f, 0f);
                
                zoomPlusImageTr.SetActive(false);
                zoomMinusImageTr.SetActive(true);
                
                ZoomCanvas(true);
            }
            else
            {
                SoundModule.PlaySound("CameraZoomOut", 1f, 0f);
                
                zoomPlusImageTr.SetActive(true);
                zoomMinusImageTr.SetActive(false);
                
                ZoomCanvas(false);
            }
        }

        /// <summary>
        /// Without zoom, this returns (xPos, 0). With zoom, Male and Female bodies move down by 270
        /// times Growth (for example, Growth 1.2 gives y = -324), and Dog01, Cat01 and Dog02 move
        /// up to y = 320. Any other body type keeps y at 0.
        /// </summary>
        Vector2 CalcCanvasPosition(bool zoomIn, float xPos = 0f)
        {
            var targetPos = new Vector2(xPos, 0f);
            if (zoomIn)
            {
                var spine = SpineCharacter.GetSpineCharacter();
                switch (spine.BodyType)
                {
                    case BodyType.Male:
                    case BodyType.Female:
                        targetPos = new Vector2(xPos, -270f * spine.Growth);
                        break;
                        
                    case BodyType.Dog01:
                    case BodyType.Cat01:
                    case BodyType.Dog02:
                        targetPos = new Vector2(xPos, 320f);
                        break;
                }
            }

            return targetPos;
        }

        /// <summary>
        /// Spawns the arrow under the cutscene exit button's anchor. It then resets the rotation
        /// before turning -90 degrees about the forward axis, so repeated calls never add up
        /// rotations.
        /// </summary>
        void AddTutorial()
        {
            Smart.Cleanup(ref tutorialArrow);

            tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", tutorialArrowAnchor, "Arrow", false);
            tutorialArrow.transform.rotation = Quaternion.identity;
            tutorialArrow.transform.Rotate(Vector3.forward, -90f);
            tutorialArrow.transform.localPosition = Vector3.zero;
            tutorialArrow.SetActive(true);
        }

        /// <summary>
        /// Tells the tutorial that the SelectClothesExit step is finished, then removes the arrow.
        /// </summary>
        void RemoveTutorial()
        {
            new TownTutorial.FinishCall {Kind = TownTutorial.Kind.SelectClothesExit}.Dispatch();
            Smart.Cleanup(ref tutorialArrow);
        }
    }
}
