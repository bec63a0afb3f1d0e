/*
 * Owns the runway canvas that shows the wardrobe character. OnRegistered creates the main and
 * extra UI spine characters, binds their animation drivers, builds the detail menus and chores,
 * then hides everything. The message handlers show and hide the runway with a slide and fade,
 * dress and recolour the character, play one-shot or looping animations, and route screenshot-mode
 * requests to the modes in the partial class. MoveRequest either snaps the runway position and
 * zoom or tweens them with a chosen easing. While tweening, CorrectRunwayCanvas shifts the runway
 * vertically to close any gap between it and the screen's top or bottom edge.
 */
using System;
using System.Collections;
using DG.Tweening;
using MT.Common;
using MT.Model;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

#pragma warning disable 0649

namespace MT
{
    public partial class RunwayCanvasController : Module
    {
        [SceneObject("UIRoot/Camera")]                                    Camera                    camera;
        [SceneObject("UIRoot/RunwayCanvas")]                              Canvas                    canvas;
        [SceneObject("UIRoot/RunwayCanvas")]                              RectTransform             canvasTr;
        [SceneObject("UIRoot/RunwayCanvas/Runway")]                       RectTransform             runwayTr;
        [SceneObject("UIRoot/RunwayCanvas/Runway")]                       CanvasGroup               runwayGroup;
        [SceneObject("UIRoot/RunwayCanvas/CharacterOrigin")]              Transform                 characterOriginTr;
        /// <summary>
        /// loopFx runs while the runway is shown. changeFx is fired by PlayChangeFx whenever a
        /// repeated animation restarts or an FxPlayCall arrives.
        /// </summary>
        [SceneObject("UIRoot/RunwayCanvas/Runway/Fx_house_clothes_loop_light")]  ParticleSystem     loopFx;
        [SceneObject("UIRoot/RunwayCanvas/Runway/Fx_house_clothes_change_01")]  ParticleSystem     changeFx;
        [SceneObject("UIRoot/RunwayCanvas/CutsceneRightButtons/ExitButton/ArrowAnchor")]    RectTransform   tutorialArrowAnchor;

        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode")]               RectTransform             screenshotModeTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay")]       CanvasGroup               overlayGroup;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay/LeftBackground")] RectTransform    leftOverlayBackgroundTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay/RightBackground")] RectTransform    rightOverlayBackgroundTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay/Logo")]  RectTransform             logoTr;
        // Default Type
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultMenu")]   RectTransform             defaultMenuTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/LeftLetterBox")] RectTransform             leftLetterBoxTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/RightLetterBox")] RectTransform            rightLetterBoxTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultLeftButtons")] RectTransform        defaultLeftButtonsTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultRightButtons")] RectTransform       defaultRightButtonsTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu")] RectTransform                detailMenuTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultLeftButtons/ZoomButton/PlusImage")] RectTransform zoomPlusImageTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultLeftButtons/ZoomButton/MinusImage")] RectTransform zoomMinusImageTr;
        [SceneObject("UIRoot/RunwayCanvas/DefaultLeftButtons/ScreenshotButton")] RectTransform defaultScreenshotButton;
        // Cutscene Type
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/CutsceneMenu")]  RectTransform             cutsceneMenuTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/CutsceneLeftButtons")] RectTransform       cutsceneLeftButtonsTr;
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/CutsceneRightButtons")] RectTransform      cutsceneRightButtonsTr;
        [SceneObject("UIRoot/RunwayCanvas/CutsceneLeftButtons/ScreenshotButton")] RectTransform     cutsceneScreenshotButton;

        [Injection] WardrobeModule wardrobeModule;

        /// <summary>
        /// The runway x used in wardrobe mode. The default screenshot mode moves the runway back
        /// here on exit.
        /// </summary>
        public const float WARDROBE_MODE_CANVAS_X_POSITION = -340f;
        /// <summary>
        /// Extra distance past the canvas's left half-width used in hidePositonX.
        /// </summary>
        const float HIDE_POSITION_OFFSET = 200f;

        /// <summary>
        /// Character scale on a 720-unit-tall canvas. OnRegistered scales it by canvas height /
        /// 720.
        /// </summary>
        const float CHARACTER_SCALE = 45f;

        public Vector2 RunwayPosition
        {
            get { return runwayTr.anchoredPosition;  }
            set { runwayTr.anchoredPosition = value; }
        }

        /// <summary>
        /// Reads only the x scale. The setter writes the same value to x and y and keeps z at 1, so
        /// the zoom stays uniform.
        /// </summary>
        public float RunwayZoom
        {
            get { return runwayTr.localScale.x; }
            set { runwayTr.localScale = new Vector3(value, value, 1f); }
        }

        public CompositeSpineCharacter SpineCharacter     { get; private set; }
        public CompositeSpineCharacter ExtraSpineCharacter { get; private set; }
        
        public string SelectedCharacterId                 { get; set; }
        public bool IsVisible                             { get; private set; }

        /// <summary>
        /// Runway x when hidden. For example, a 1280-wide canvas gives -640 - 200 = -840.
        /// </summary>
        float hidePositonX;

        CharacterAnimation animation      = new CharacterAnimation();
        CharacterAnimation extraCharacterAnimation = new CharacterAnimation();

        ScreenshotModeType screenshotModeType = ScreenshotModeType.None;

        bool detailMenuActiveStatus = false;

        /// <summary>
        /// Reused buffer for GetWorldCorners, which fills four corners, so CorrectRunwayCanvas
        /// allocates nothing per frame.
        /// </summary>
        Vector3[] cornerVectors = new Vector3[4];

        float letterBoxWidth = 0f;

        /// <summary>
        /// For example, a canvas 1080 tall gives canvasScale 1.5 and a character scale of 67.5. The
        /// extra character sits 110 units to the right and gets a value one above the main
        /// character's. The animations are initialized before RegisterDetailMenu, which hands
        /// extraCharacterAnimation to its menu.
        /// </summary>
        public override void OnRegistered()
        {
            canvasTr.SetActive(false);
            IsVisible = false;

            hidePositonX = -canvasTr.rect.width * 0.5f - HIDE_POSITION_OFFSET;

            var canvasScale = canvasTr.rect.height / 720f;
            var charScale = CHARACTER_SCALE * canvasScale;
            SpineCharacter = UICharacterManager.Create(null, new Vector3(charScale, charScale, 1f), Vector3.zero,
                false, this.canvas.sortingOrder + 1, characterOriginTr);
            ExtraSpineCharacter = UICharacterManager.Create(null, new Vector3(charScale, charScale, 1f), new Vector3(110f, 0f, 0f),
                true, this.canvas.sortingOrder + 2, characterOriginTr);

            logoTr.SetLocalScaleXY(canvasScale, canvasScale);

            animation.Initialize(SpineCharacter);
            extraCharacterAnimation.Initialize(ExtraSpineCharacter);

            // Both screenshot buttons appear only when the "UseScreenshotFeature" config is on,
            // defaulting to off.
            defaultScreenshotButton.SetActive(GameSystem.IsConfigOn("UseScreenshotFeature", false));
            cutsceneScreenshotButton.SetActive(GameSystem.IsConfigOn("UseScreenshotFeature", false));
            screenshotModeTr.SetActive(false);

            RegisterDetailMenu();
            RegisterChore();

            logoTr.SetActive(false);
            loopFx.SetActive(false);
            changeFx.SetActive(false);
        }

        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);
            animation.Cleanup();
            extraCharacterAnimation.Cleanup();
            UICharacterManager.Cleanup(SpineCharacter);
            UICharacterManager.Cleanup(ExtraSpineCharacter);
            screenshotModeTr.SetActive(false);
        }

        [Handler]
        IEnumerator Handler(ShowCall msg)
        {
            SetCharacter(msg.CharacterId);

            canvasTr.SetActive(true);
            IsVisible = true;

            if (msg.Immediately == false)
            {
                var tracker = TimeTracker.Create(0.8f, ClockType.UnityFrameTime);
                while (tracker.IsIntervalOver == false)
                {
                    var t = Easing.ExpoOut(tracker.IntervalRate01);
                    runwayGroup.alpha = t;
                    RunwayPosition = RunwayPosition.OverrideX(Mathf.Lerp(hidePositonX, msg.RunwayPosition, t));
                    yield return WaitFor.Update();
                }
            }

            runwayGroup.alpha = 1f;
            RunwayPosition = RunwayPosition.OverrideX(msg.RunwayPosition);
            loopFx.SetActive(true);
        }
        
        [Handler]
        IEnumerator Handler(HideCall msg)
        {
            loopFx.Stop();
            var from = RunwayPosition;
            var to = RunwayPosition.OverrideX(hidePositonX);
            if (msg.Immediately == false)
            {
                var tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
                while (tracker.IsIntervalOver == false)
                {
                    var t = Easing.ExpoOut(tracker.IntervalRate01);
                    runwayGroup.alpha = 1f - t;
                    RunwayPosition = Vector2.Lerp(from, to, t);
                    yield return WaitFor.Update();
                }
            }

            runwayGroup.alpha = 0f;
            RunwayZoom = 1f;
            RunwayPosition = new Vector2(hidePositonX, 0f);
            SpineCharacter.Stop();
            canvasTr.SetActive(false);
            IsVisible = false;
            loopFx.SetActive(false);
            changeFx.SetActive(false);
        }

        [Handler]
        void Handler(SetCall msg)
        {
            SpineCharacter.SetCostume(msg.Item);
            SpineCharacter.Apply();
        }

        [Handler]
        void Handler(SetColorCall msg)
        {
            switch (msg.ItemType)
            {
                case CostumeItemType.BodyColor:
                    SpineCharacter.OverrideBodyColor = msg.PresetItem;
                    break;
                case CostumeItemType.HairColor:
                    SpineCharacter.OverrideHairColor = msg.PresetItem;
                    break;
                case CostumeItemType.EyebrowColor:
                    SpineCharacter.OverrideEyebrowColor = msg.PresetItem;
                    break;
                case CostumeItemType.EyelashesColor:
                    SpineCharacter.OverrideEyelashesColor = msg.PresetItem;
                    break;
                case CostumeItemType.LipsColor:
                    SpineCharacter.OverrideLipsColor = msg.PresetItem;
                    break;
                case CostumeItemType.PupilColor:
                    SpineCharacter.OverridePupilColor = msg.PresetItem;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SpineCharacter.Apply();
        }

        [RequestHandler]
        IEnumerator Handler(MoveRequest req)
        {
            if (req.Delay > 0.01f)
            {
                yield return WaitFor.Seconds(req.Delay);
            }

            if (Mathf.Approximately(req.Interval, 0f))
            {
                RunwayPosition = req.TargetPosition;
                RunwayZoom = req.TargetZoom;
                req.Reply();
                yield break;
            }

            var tracker = TimeTracker.Create(req.Interval, ClockType.UnityFrameTime);

            var easing      = Easing.Select(req.Easing);
            var fromPos     = RunwayPosition;
            var fromZoom    = RunwayZoom;

            while (tracker.IsIntervalOver == false)
            {
                var t = easing(tracker.IntervalRate01);

                RunwayPosition  = Vector2.LerpUnclamped(fromPos, req.TargetPosition, t);
                RunwayZoom      = Mathf.LerpUnclamped(fromZoom, req.TargetZoom, t);

                CorrectRunwayCanvas();

                yield return WaitFor.Update();
            }

            RunwayPosition = req.TargetPosition;
            RunwayZoom = req.TargetZoom;

            CorrectRunwayCanvas();

            req.Reply();
        }

        /// <summary>
        /// Unity's GetWorldCorners fills bottom-left at index 0 and top-right at index 2. If the
        /// bottom edge is above the screen bottom, the runway moves down. For example, a bottom
        /// edge at 30 px with scale factor 1.5 moves it by -20 canvas units. Only if the bottom
        /// edge is not above the screen bottom is a gap at the top checked, so each call fixes at
        /// most one edge.
        /// </summary>
        void CorrectRunwayCanvas()
        {
            // 경계를 초과하지 않도록 보정
            runwayTr.GetWorldCorners(cornerVectors);

            var leftTopPosition = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[0]);
            var rightBottomPosition = RectTransformUtility.WorldToScreenPoint(camera, cornerVectors[2]);

            var correctYPosition = 0f;
            if (leftTopPosition.y > 0)
            {
                correctYPosition = -leftTopPosition.y / canvas.scaleFactor;
            }
            else if (rightBottomPosition.y < Screen.height)
            {
                correctYPosition = (Screen.height - rightBottomPosition.y) / canvas.scaleFactor;
            }

            if (correctYPosition.Approximately(0f) == false)
            {
                RunwayPosition = RunwayPosition.OverrideY(RunwayPosition.y + correctYPosition);
            }
        }

        [RequestHandler]
        IEnumerator Handler(RandomAnimRequest req)
        {
            animation.PlayRandom(req.AnimGroup, false);
            yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            req.Reply();
        }
        
        [RequestHandler]
        IEnumerator Handler(AnimRequest req)
        {
            if (animation.Play(req.AnimType, false))
            {
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            }

            req.Reply();
        }
        
        [RequestHandler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(ScreenshotModeReqeust req)
        {
            switch (req.Type)
            {
                case ScreenshotModeType.Default:
                    yield return DefaultScreenshotMode(req);
                    break;

                case ScreenshotModeType.Cutscene:
                    yield return CutsceneScreenshotMode(req);
                    break;

                case ScreenshotModeType.None:
                default:
                    yield break;
            }
        }

        [Handler]
        void Handler(FxPlayCall msg)
        {
            PlayChangeFx();
        }

        [Handler]
        void Handler(ChangeCharacterCall msg)
        {
            SetCharacter(msg.CharacterId);
        }

        [Handler]
        void Handler(PlayRandomAnimationRepeatedlyCall msg)
        {
            Smart.Cleanup(ref animationChore);
            animationChore = Chore.Execute(PlayRandomAnimationRepeatedly(msg.AnimGroup));
        }

        [Handler]
        void Handler(PlayAnimationRepeatedlyCall msg)
        {
            Smart.Cleanup(ref animationChore);
            animationChore = Chore.Execute(PlayAnimationRepeatedly(msg.AnimType));
        }

        [Handler]
        void Hanlder(SetLogoCall msg)
        {
            SetLogo(msg.LogoType);
        }

        [Handler("RunwayCanvas/ScreenshotMode", ChoreScheme.Single)]
        IEnumerator Handler_ScreenshotMode(InputAssistant.PointerClicked msg)
        {
            if (detailMenuActiveStatus == false)
            {
                yield break;
            }
            
            yield return HideDetailMenu();
        }

        [Handler]
        void Handler(TownTutorial.Begin msg)
        {
            if (msg.Kind == TownTutorial.Kind.SelectClothesExit)
            {
                AddTutorial();
            }
        }

        /// <summary>
        /// The zoom factor is 1440 / canvas height. For example, a 720-tall canvas gives 2 and a
        /// 1080-tall canvas gives about 1.33; unzoomed is 1. The second argument is passed to
        /// CalcCanvasPosition as its x value.
        /// </summary>
        public void ZoomCanvas(bool zoomIn, float originYPos = 0f)
        {
            new MoveRequest
            {
                TargetPosition = CalcCanvasPosition(zoomIn, originYPos),
                TargetZoom = zoomIn ? 1440f / canvasTr.rect.height : 1f,
                Interval = 0.5f,
                Easing = Easing.Equation.CubicOut,
            }.Request();
        }
        
        public class ShowCall : MessageBase
        {
            public string CharacterId;
            public float RunwayPosition;
            public bool Immediately;
        }
        
        public class SetCall : MessageBase
        {
            public CostumeItem Item;
        }

        public class SetColorCall : MessageBase
        {
            public CostumeItemType ItemType;
            public ColorPresetItem PresetItem;
        }
        
        public class HideCall : MessageBase
        {
            public bool Immediately;
        }
        
        public class MoveRequest : RequestBase
        {
            public Vector2      TargetPosition;
            /// <summary>
            /// Defaults to 1, so any request that leaves it unset also resets the zoom.
            /// </summary>
            public float        TargetZoom = 1f;
            public float        Delay;
            public float        Interval;
            public Easing.Equation Easing;
        }
        
        public class AnimRequest : RequestBase
        {
            public CharacterAnimation.AnimType   AnimType;
        }
        
        public class RandomAnimRequest : RequestBase
        {
            public CharacterAnimation.AnimGroup AnimGroup;
        }

        public class ScreenshotModeReqeust : RequestBase
        {
            public ScreenshotModeType Type;
        }

        public class FxPlayCall : MessageBase
        {
            
        }

        public class ChangeCharacterCall : MessageBase
        {
            public string CharacterId;
        }

        public class PlayRandomAnimationRepeatedlyCall : MessageBase
        {
            public CharacterAnimation.AnimGroup AnimGroup;
        }

        public class PlayAnimationRepeatedlyCall : MessageBase
        {
            public CharacterAnimation.AnimType AnimType;
        }
        
        public class SetLogoCall : MessageBase
        {
            public LogoDetailMenu.LogoType LogoType;
        }
    }
}
