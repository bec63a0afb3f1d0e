/*
 * Shows a device camera feed in a RawImage inside a square area sized from the screen height, and
 * lets callers start, stop and toggle between a main and a front camera. The static availability
 * properties probe WebCamTexture.devices once and cache the chosen device name, or a sentinel when
 * none matches, in static fields shared by every instance. OnInitialized builds the textures from
 * those cached names, selects the main one and then stops it, so the feed runs only after Play is
 * called with camera permission granted. Update then keeps the image's rotation, mirroring and
 * width in step with the running feed each frame.
 */
#pragma warning disable CS0626

using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class RunwayWebCamComponent : UnityComponent
    {
        public RawImage RawImage;

        [SceneObject("./")]
        private RectTransform rectTr;

        [SceneObject("./VideoImage")]
        private RectTransform rawImageRectTr;

        [SceneObject("UIRoot/RunwayCanvas")]
        private Canvas runwayCanvas;

        /// <summary>
        /// Sentinel written into the static name fields once a probe finds no matching device, so
        /// later reads answer false without probing again; an empty name means no probe has run
        /// yet.
        /// </summary>
        private const string NO_CAMERA_NAME = "_NoCamera";
        private static string mainCameraName = string.Empty;
        private static string frontCameraName = string.Empty;

        private WebCamTexture mainWebCamTexture;
        private WebCamTexture frontWebCamTexture;
        private WebCamType activeWebCamType;
        private WebCamTexture activeWebCamTexture;
        private Quaternion baseRotation;
        private float rectSideLength;

        public enum WebCamType
        {
            None,
            Main,
            Front,
        }

        public static bool MainCameraAvailable
        {
            // On the first read the empty cache triggers IsMainCameraAvailable, which fills
            // mainCameraName as a side effect; later reads only compare against the sentinel.
            get => mainCameraName.IsNullOrEmpty() ? IsMainCameraAvailable() : mainCameraName != NO_CAMERA_NAME;
        }

        public static bool FrontCameraAvailable
        {
            get => frontCameraName.IsNullOrEmpty() ? IsFrontCameraAvailable() : frontCameraName != NO_CAMERA_NAME;
        }

        public static bool IsMainCameraAvailable()
        {
            // The main camera is simply the first listed device; with zero devices the sentinel is
            // cached and false returned.
            if (WebCamTexture.devices.Length == 0)
            {
                mainCameraName = NO_CAMERA_NAME;
                return false;
            }
            else
            {
                mainCameraName = WebCamTexture.devices[0].name;
                return true;
            }
        }

        public static bool IsFrontCameraAvailable()
        {
            // Index 0 is skipped because it is taken as the main camera, so a front camera needs
            // at least two devices; the first later device flagged front-facing wins, e.g. devices
            // [back, back, front] picks index 2.
            if (2 <= WebCamTexture.devices.Length)
            {
                for (int i = 1; i < WebCamTexture.devices.Length; i++)
                {
                    if (WebCamTexture.devices[i].isFrontFacing)
                    {
                        frontCameraName = WebCamTexture.devices[i].name;
                        return true;
                    }
                }
            }

            frontCameraName = NO_CAMERA_NAME;
            return false;
        }

        public void Play()
        {
            if (this.activeWebCamTexture == null)
            {
                return;
            }

            // Without granted camera permission the call returns quietly and the texture stays
            // stopped; the caller gets no signal that nothing played.
            if (NativeCamera.CheckPermission() != NativeCamera.Permission.Granted)
            {
                return;
            }

            this.activeWebCamTexture.Play();
        }

        public void Stop()
        {
            if (this.activeWebCamTexture == null)
            {
                return;
            }

            this.activeWebCamTexture.Stop();
        }

        public void SwitchCamera()
        {
            // Toggling needs both cameras, so with only one the current feed is left as is; any
            // active type other than Main, including None, switches to Main.
            if (!MainCameraAvailable || !FrontCameraAvailable)
            {
                return;
            }

            switch (this.activeWebCamType)
            {
                case WebCamType.Main:
                    SetActiveWebCamTexture(WebCamType.Front);
                    break;

                default:
                    SetActiveWebCamTexture(WebCamType.Main);
                    break;
            }
        }

        protected override void OnInitialized()
        {
            // The side length is the screen height in canvas units, e.g. 1080 px at scale factor
            // 1.5 gives 720; the container and the image both start as that square, and Update
            // later changes only the image's width.
            this.rectSideLength = Screen.height / this.runwayCanvas.scaleFactor;
            this.rectTr.sizeDelta = new Vector2(this.rectSideLength, this.rectSideLength);
            this.rawImageRectTr.sizeDelta = this.rectTr.sizeDelta;

            // The starting rotation is kept so Update can apply the feed's videoRotationAngle on
            // top of it each frame rather than onto the previous frame's result.
            this.baseRotation = this.rawImageRectTr.rotation;

            if (MainCameraAvailable)
            {
                this.mainWebCamTexture = new WebCamTexture(mainCameraName, Screen.width, Screen.height);
                // The front texture is created only when a main camera also exists; otherwise it
                // stays null and SwitchCamera refuses to toggle.
                if (FrontCameraAvailable)
                {
                    this.frontWebCamTexture = new WebCamTexture(frontCameraName, Screen.width, Screen.height);
                }

                // SetActiveWebCamTexture ends by calling Play, so this Stop leaves the selected
                // feed idle until a caller starts it.
                this.SetActiveWebCamTexture(WebCamType.Main);
                this.Stop();
            }
            else
            {
                Debug.Log("사용 가능한 카메라 장치가 없습니다.");
            }
        }

        void Update()
        {
            if (!IsInitialized)
            {
                return;
            }

            if (this.activeWebCamType == WebCamType.None)
            {
                return;
            }

            // Layout is only derived from a feed that is playing, so the texture's reported size
            // is the running camera's.
            if (this.activeWebCamTexture == null || !this.activeWebCamTexture.isPlaying)
            {
                return;
            }

            // The feed's rotation angle is applied about Vector3.up relative to baseRotation, so
            // each frame replaces the previous rotation instead of adding to it.
            this.rawImageRectTr.rotation = this.baseRotation * Quaternion.AngleAxis(this.activeWebCamTexture.videoRotationAngle, Vector3.up);

            if (this.activeWebCamType == WebCamType.Main)
            {
                // Flips depend on Screen.orientation: the main feed is unflipped in LandscapeLeft
                // and flipped vertically in any other orientation, while the front feed is always
                // mirrored horizontally and also flipped vertically outside LandscapeLeft.
                this.rawImageRectTr.localScale = (Screen.orientation == ScreenOrientation.LandscapeLeft) ? Vector3.one : new Vector3(1, -1, 1);
            }
            else
            {
                this.rawImageRectTr.localScale = (Screen.orientation == ScreenOrientation.LandscapeLeft) ? new Vector3(-1, 1, 1) : new Vector3(-1, -1, 1);
            }

            // The image width follows the feed's aspect ratio at a fixed height, e.g. a 1280x720
            // feed with side 720 gives 1280 by 720 units, so the image can extend past the square
            // container.
            float extsX = ((float)this.activeWebCamTexture.width / (float)this.activeWebCamTexture.height);

            this.rawImageRectTr.sizeDelta = new Vector2(this.rectSideLength * extsX, this.rectSideLength);
        }

        private void SetActiveWebCamTexture(WebCamType webCamType)
        {
            // Stop runs while activeWebCamTexture still points at the old texture, so the previous
            // camera is halted before the swap and only one feed runs.
            this.Stop();

            switch (webCamType)
            {
                case WebCamType.Main:
                    this.RawImage.texture = this.mainWebCamTexture;
                    // Both the RawImage texture and its material's main texture are pointed at the
                    // same WebCamTexture, and the active fields change together so Play, Stop and
                    // Update act on the texture being shown.
                    this.RawImage.material.mainTexture = this.mainWebCamTexture;
                    this.activeWebCamTexture = this.mainWebCamTexture;
                    this.activeWebCamType = WebCamType.Main;
                    break;
                case WebCamType.Front:
                    this.RawImage.texture = this.frontWebCamTexture;
                    this.RawImage.material.mainTexture = this.frontWebCamTexture;
                    this.activeWebCamTexture = this.frontWebCamTexture;
                    this.activeWebCamType = WebCamType.Front;
                    break;
                // None and any unknown value clear the image and the active texture, so the Play
                // call at the end returns early.
                case WebCamType.None:
                default:
                    this.RawImage.texture = null;
                    this.RawImage.material.mainTexture = null;
                    this.activeWebCamTexture = null;
                    this.activeWebCamType = WebCamType.None;
                    break;
            }

            this.Play();
        }
    }
}
