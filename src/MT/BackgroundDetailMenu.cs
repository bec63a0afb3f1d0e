/*
 * Drives the screenshot-mode background picker. Choosing a list item runs ChangeBackground, which
 * switches between three views: a sprite loaded from Resources, a live webcam feed that needs
 * camera permission, or a wide default view with the looping particle effect. It then records the
 * choice and refreshes the list highlight. selectedBackground is shared state: Initialize and
 * OnCleanup clear it, SetupMenu and UpdateListItems fall back to "Runway" when it is empty, and
 * ChangeBackground writes it only on paths that reach the end, unless spriteChangeOnly is set. The
 * camera button's active state doubles as the guard that SwitchCamera checks.
 */
namespace MT 
{
    using System.Collections;
    using System.Collections.Generic;
    using Melvezo;
    using static Melvezo.InputAssistant;
    using UnityEngine;
    using UnityEngine.UI;
    using MT.Model;

    public class BackgroundDetailMenu : ScreenshotDetailMenu
    {
        public const string DEFAULT_BACKGROUND_NAME = "Runway";
        public const string WEB_CAM_BACKGROUND_NAME = "WebCam";
        public const string SNAPSHOT_BACKGROUND_PATH = "UI/SnapshotBg/";
        [Melvezo.SceneObject("UIRoot/RunwayCanvas/Background")]
        private RectTransform screenshotBgTr;
        [Melvezo.SceneObject("UIRoot/RunwayCanvas/Background/Image")]
        private Image screenshotBgImage;
        [Melvezo.SceneObject("UIRoot/RunwayCanvas/Background/WebCam")]
        private RunwayWebCamComponent screenshotBgWebCam;

        [Melvezo.SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/Overlay/CameraButton")]
        private RectTransform cameraButtonTr;

        [Melvezo.SceneObject("UIRoot/RunwayCanvas/Runway/Fx_house_clothes_loop_light")]
        private ParticleSystem loopFx;

        [Melvezo.SceneObject("UIRoot/RunwayCanvas/DefaultRightButtons/BackgroundButton/BackgroundImage/Image")]
        private Image selectedBgImage;
        /// <summary>
        /// Holds a list item's GameObject name, which is also the sprite name under
        /// SNAPSHOT_BACKGROUND_PATH, because the click handler passes the item name straight to
        /// ChangeBackground.
        /// </summary>
        private string selectedBackground;

        [Melvezo.PrefabPoolAttribute("UI/BackgroundMenu", "UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu", "BackgroundMenu")]
        public override RectTransform MenuTr { get; protected set; }
        [Melvezo.PrefabPoolAttribute("UI/BackgroundMenu", null, null, ChildPath = "Viewport/List")]
        public override RectTransform ItemListTr { get; protected set; }

        public string SelectedBackground { get { return selectedBackground; } }

        public void Initialize()
        {
            BeginInitialize();

            MenuTr.anchoredPosition = Vector2.zero;
            MenuTr.SetActive(true);
            // Cleared so that the next SetupMenu falls back to DEFAULT_BACKGROUND_NAME instead of
            // reusing a stale choice.
            selectedBackground = null;

            EndInitialize();
        }

        protected override void OnCleanup()
        {
            MenuTr.SetActive(false);
            selectedBackground = null;
        }

        [Melvezo.Handler("BackgroundItem", ChoreScheme.Single)]
        private IEnumerator Handler_BackgroundItem(Clicked msg)
        {
            // A click on the item already selected returns early, so the sprite is not reloaded
            // and the webcam is not restarted.
            if (msg.GameObject.name == selectedBackground)
                yield break;

            yield return ChangeBackground(msg.GameObject.name);
        }

        public override void SetupMenu()
        {
            // Reapplies the earlier choice, or the default when there is none; right after
            // Initialize this loads "UI/SnapshotBg/Runway".
            Chore.Execute(ChangeBackground(!selectedBackground.IsNullOrEmpty() ? selectedBackground : DEFAULT_BACKGROUND_NAME));
        }

        public override void UpdateListItems(bool updateScroll = false)
        {
            // Applies the same fallback so that a highlight shows even before any ChangeBackground
            // has set the selection.
            selectedBackground = !selectedBackground.IsNullOrEmpty() ? selectedBackground : DEFAULT_BACKGROUND_NAME;
            RectTransform selectedItemTr = null;
            foreach (Transform item in ItemListTr)
            {
                // Without a main camera the webcam item is hidden and skipped, so it can never be
                // highlighted or clicked.
                if (item.name == WEB_CAM_BACKGROUND_NAME && !RunwayWebCamComponent.MainCameraAvailable)
                {
                    item.SetActive(false);
                    continue;
                }

                if (item.name == selectedBackground)
                {
                    // Copies the selected item's thumbnail onto the background button, so the
                    // button mirrors the current choice.
                    selectedBgImage.sprite = item.FindChildByName<Image>("Image").sprite;
                    item.FindChildByName("Selected").SetActive(true);
                    selectedItemTr = item.RectTransform();
                }
                else
                {
                    item.FindChildByName("Selected").SetActive(false);
                }

                item.SetActive(true);
            }

            // ChangeBackground calls this method without updateScroll, so scrolling happens only
            // when a caller asks for it and a matching item was found.
            if (updateScroll && selectedItemTr != null)
            {
                DPC.Reserve(0.1f, () => ScrollListToTarget(selectedItemTr));
            }
        }

        /// <summary>
        /// wideDefaultBackground takes priority over name. With spriteChangeOnly set, only the
        /// visuals change, and both the stored selection and the list highlight stay as they were.
        /// </summary>
        public IEnumerator ChangeBackground(string name, bool spriteChangeOnly = false, bool wideDefaultBackground = false)
        {
            if (wideDefaultBackground)
            {
                screenshotBgTr.SetActive(false);
                loopFx.SetActive(true);
                HideCameraButton();
                screenshotBgWebCam.Stop();
            }
            else if(name == WEB_CAM_BACKGROUND_NAME)
            {
                // If permission is not Granted, the method exits before touching any view, so the
                // previous background and selection remain.
                var permissionChore = ChoreReturn.Call(TryGetPermission());
                yield return permissionChore;
                if (permissionChore.Value != NativeCamera.Permission.Granted)
                    yield break;

                screenshotBgTr.SetActive(true);
                screenshotBgImage.SetActive(false);
                screenshotBgWebCam.transform.SetActive(true);
                loopFx.SetActive(false);

                // The button appears only when a front camera exists, which in turn controls
                // whether SwitchCamera does anything.
                ShowCameraButton();
                screenshotBgWebCam.Play();
            }
            else
            {
                var newSprite = Resources.Load<Sprite>(SNAPSHOT_BACKGROUND_PATH + name);
                if (newSprite == null)
                {
                    // A missing sprite logs a warning and exits early, leaving both the current
                    // background and selectedBackground unchanged.
                    Debug.LogWarning("배경 이미지 리소스가 존재하지 않습니다, name=" + name);
                    yield break;
                }

                screenshotBgImage.sprite = newSprite;
                screenshotBgTr.SetActive(true);
                screenshotBgImage.SetActive(true);
                screenshotBgWebCam.transform.SetActive(false);
                loopFx.SetActive(false);

                HideCameraButton();
                // Every path that leaves webcam mode stops the feed.
                screenshotBgWebCam.Stop();
            }

            if (!spriteChangeOnly)
            {
                // Also runs on the wide default path, so the given name is recorded there as well
                // unless spriteChangeOnly is set.
                selectedBackground = name;
                UpdateListItems();
            }
        }

        public void SwitchCamera()
        {
            // The camera button is hidden outside webcam mode and when no front camera exists, so
            // its visibility serves as the mode check.
            if (!GetCameraButtonStatus())
                return;

            screenshotBgWebCam.SwitchCamera();
        }

        public bool GetCameraButtonStatus()
        {
            return cameraButtonTr.GetActiveSelf();
        }

        public void ShowCameraButton()
        {
            cameraButtonTr.SetActive(RunwayWebCamComponent.FrontCameraAvailable);
        }

        public void HideCameraButton()
        {
            cameraButtonTr.SetActive(false);
        }

        /// <summary>
        /// Returns at once when access is already Granted; otherwise a dialog explains the request,
        /// with different text for Denied. If the dialog is cancelled, the original result is
        /// returned. On confirm, ShouldAsk yields the outcome of RequestPermission, while Denied
        /// opens the app settings and still returns Denied, so ChangeBackground stops there.
        /// </summary>
        private IEnumerator<ChoreReturn<NativeCamera.Permission>> TryGetPermission()
        {
            var result = NativeCamera.CheckPermission();
            if (result == NativeCamera.Permission.Granted)
            {
                yield return ChoreReturn.Return(result);
                yield break;
            }

            var dialog = ClosableDialog.Show(
                    I18N.GetText("title_accessLibrary"),
                    I18N.GetText(result == NativeCamera.Permission.Denied ? "desc_accessLibraryDenied2" : "desc_accessLibrary2"),
                    I18N.GetText(result == NativeCamera.Permission.Denied ? "btn_openAppSetting" : "btn_ok"),
                    DialogOptions.AutoClose);
            yield return ChoreReturn.Control(DialogEx.WaitForClose(dialog));
            if (!dialog.IsConfirmed)
            {
                yield return ChoreReturn.Return(result);
                yield break;
            }

            // Lets one update pass after the dialog closes before calling into NativeCamera.
            yield return ChoreReturn.Control(WaitFor.Update());

            if (result == NativeCamera.Permission.ShouldAsk)
            {
                result = NativeCamera.RequestPermission();
            }
            else if(result == NativeCamera.Permission.Denied)
            {
                NativeCamera.OpenSettings();
            }

            yield return ChoreReturn.Return(result);
        }
    }
}
