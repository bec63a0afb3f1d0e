/*
 * Captures the screen, crops it to a centered square, then shows it in a preview dialog from which
 * the user can save it to the gallery or share it, with CaptureStart, CaptureEnd and Finished
 * messages marking the stages. CaptureAndPreview starts CaptureChore, which reopens the preview
 * dialog until isProcessed is set: a successful save or a dismissed dialog sets it, while sharing
 * and failed saves leave it false so the preview returns. Input is blocked while a chosen action
 * runs. ScreenshotDetailMenu is a separate abstract base for menus whose item list can be scrolled
 * to bring a target into view.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

namespace MT
{
    public abstract class ScreenshotDetailMenu : EntityBase
    {
        public enum DetailMenuType
        {
            Background,
            Animation,
            ExtraCharacter,
            Logo,
        }

        [Injection]
        protected RunwayCanvasController CanvasController;

        [SceneObject("UIRoot/RunwayCanvas")]
        private Canvas canvas;

        public abstract RectTransform MenuTr { get; protected set; }

        public abstract RectTransform ItemListTr { get; protected set; }

        public abstract void SetupMenu();

        public abstract void UpdateListItems(bool updateScroll = false);

        /// <summary>
        /// Moves the item list so the target sits near the middle of the screen, clamped so the
        /// list never slides past its own edges; a list no taller than the screen is left
        /// untouched.
        /// </summary>
        protected void ScrollListToTarget(RectTransform target)
        {
            float listHeight = this.ItemListTr.sizeDelta.y;
            float screenHeight = Screen.height / canvas.scaleFactor;
            if (screenHeight < listHeight)
            {
                // Example: a list 2000 tall on a screen 1200 tall gives a range of 400; a target
                // at y -600 asks for posY 600, which is clamped to 400.
                float displayHeightRange = (listHeight - screenHeight) / 2;
                float posY = -1 * target.anchoredPosition.y;
                if (posY < -1 * displayHeightRange)
                {
                    posY = -1 * displayHeightRange;
                }
                else if (displayHeightRange < posY)
                {
                    posY = displayHeightRange;
                }
                this.ItemListTr.anchoredPosition = this.ItemListTr.anchoredPosition.OverrideY(posY);
            }
        }
    }
    public class ScreenshotModule : Module
    {
        public class CaptureStart : MessageBase { }
        public class CaptureEnd : MessageBase { }
        public class Finished : MessageBase { }

        /// <summary>
        /// Cleared before each preview loop and set only by a dismissed dialog or a successful
        /// save; while it stays false CaptureChore shows the preview again.
        /// </summary>
        private bool isProcessed = false;
        private CaptureStart captureStartMsg = new CaptureStart();
        private CaptureEnd captureEndMsg = new CaptureEnd();
        private Finished finishedMsg = new Finished();

        /// <summary>
        /// Returns false only when no ScreenshotModule is registered; otherwise the capture runs as
        /// a chore, and true means only that it was started.
        /// </summary>
        public static bool CaptureAndPreview(string shareText = null)
        {
            var screenshotModule = GameSystem.FindModule<ScreenshotModule>();
            if (screenshotModule == null)
            {
                return false;
            }

            Chore.Execute<string>(screenshotModule.CaptureChore, shareText);
            return true;
        }

        private IEnumerator CaptureChore(string shareText)
        {
            captureStartMsg.Dispatch();

            // The capture happens a frame after CaptureStart is dispatched, so what listeners
            // change in response is what gets captured.
            yield return WaitFor.Update();
            yield return WaitFor.OnDisplaying();

            Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture(1);

            // The square side is the shorter dimension rounded down to even, taken around the
            // center, e.g. 1920x1080 gives centers 960 and 540, half 540, size 1080, and a read
            // window starting at x 420, y 0.
            int centerX = Mathf.FloorToInt(texture.width / 2f);
            int centerY = Mathf.FloorToInt(texture.height / 2f);
            int sizeHalf = Mathf.Min(centerX, centerY);
            int size = sizeHalf * 2;

            var squareTexture = new Texture2D(size, size, texture.format, false);

            Color[] pixels = texture.GetPixels();
            // This array is fetched only for its size; every one of its size*size entries is
            // overwritten in the loop below.
            Color[] squarePixels = squareTexture.GetPixels();

            int rxStart = centerX - sizeHalf;
            int ryStart = centerY - sizeHalf;

            for (int y = 0; y < size; y++)
            {
                int ry = y + ryStart;
                for (int x = 0; x < size; x++)
                {
                    int rx = x + rxStart;
                    
                    // Both arrays are row-major, so the source index steps by the full texture
                    // width and the destination index by size.
                    int readIndex = ry * texture.width + rx;

                    int writeIndex = y * size + x;

                    squarePixels[writeIndex] = pixels[readIndex];

                }
            }
            squareTexture.SetPixels(squarePixels);
            squareTexture.Apply();

            // The full-screen texture is no longer needed once copied; the square one lives until
            // the preview loop ends.
            UnityEngine.Object.Destroy(texture);

            captureEndMsg.Dispatch();

            isProcessed = false;
            while (!isProcessed)
            {
                yield return ScreenshotPreviewDialogChore(squareTexture, shareText);
            }

            GameObject.Destroy(squareTexture);

            finishedMsg.Dispatch();
        }

        private IEnumerator ScreenshotPreviewDialogChore(Texture2D texture, string shareText)
        {
            // Each pass shows a fresh dialog with title and description hidden and the square
            // texture in its RawImage.
            var dialog = PrefabDialog.Show("UI/ScreenshotPreviewDialog", DialogOptions.AutoClose);
            dialog.Tr.FindChildByPath<RectTransform>("TitleFrame").SetActive(false);
            dialog.Tr.FindChildByPath<RectTransform>("DescText").SetActive(false);
            
            var rawImage = dialog.Tr.FindChildByPath<RawImage>("RawImage");
            rawImage.texture = texture;
            
            DispatcherNodeComponent.Register(dialog.Tr, this);

            yield return dialog.WaitForClose();
            
            DispatcherNodeComponent.Unregister(dialog.Tr, this);

            // Input stays blocked from the dialog's close until the chosen action finishes;
            // SaveChore allows it again only while its own permission dialog is open.
            InputBlockModule.Block();

            if (dialog.IsConfirmed)
            {
                // Ok saves to the gallery; any other confirm type shares.
                if (dialog.ConfirmType == DialogConfirmType.Ok)
                {
                    yield return SaveChore(texture);
                }
                else
                {
                    yield return ShareChore(texture, shareText);
                }
            }
            else
            {
                this.isProcessed = true;
            }

            InputBlockModule.Allow();
        }

        private IEnumerator SaveChore(Texture2D texture)
        {
            yield return WaitFor.Update();

            var permission = NativeGallery.CheckPermission();
            if (permission != NativeGallery.Permission.Granted)
            {
                // When permission is not granted the user is told why first: ShouldAsk gets an
                // explanation with an Ok button, any other state the denied text with an
                // app-settings button; closing without confirming ends the save with isProcessed
                // still false, so the preview shows again.
                var dialog = ClosableDialog.Show(Model.I18N.GetText("title_accessLibrary"), Model.I18N.GetText(permission == NativeGallery.Permission.ShouldAsk ? "desc_accessLibrary" : "desc_accessLibraryDenied"), Model.I18N.GetText(permission == NativeGallery.Permission.ShouldAsk ? "btn_ok" : "btn_openAppSetting"), DialogOptions.AutoClose);
                InputBlockModule.Allow();

                yield return dialog.WaitForClose();

                InputBlockModule.Block();

                if (dialog.IsConfirmed == false)
                {
                    yield break;
                }

                yield return WaitFor.Update();
            }

            // After the explanation, ShouldAsk asks the system for permission, while Denied opens
            // the settings and the save then ends, since the local value stays Denied.
            if (permission == NativeGallery.Permission.ShouldAsk)
            {
                permission = NativeGallery.RequestPermission();
            }
            else if (permission == NativeGallery.Permission.Denied)
            {
                NativeGallery.OpenSettings();
            }

            if (permission != NativeGallery.Permission.Granted)
            {
                yield break;
            }

            // The gallery callback can arrive later, so the chore polls every half second; an
            // empty or null error string is treated as success.
            bool finish = false;
            string message = string.Empty;
            NativeGallery.SaveImageToGallery(texture, "Runway Story", string.Format("runwaystory_{0:yyyyMMddHHmmss}.png", System.DateTime.Now), delegate (string error)
            {
                finish = true;
                message = error;
            });

            while (!finish)
            {
                yield return WaitFor.Seconds(0.5f);
            }

            // A failed save shows the error and leaves isProcessed false, so the preview returns
            // for another try.
            if (message.IsNullOrEmpty() == false)
            {
                NotificationModule.ShowMessage(message, 4f, false);
            }
            else
            {
                this.isProcessed = true;
                NotificationModule.ShowMessage(Model.I18N.GetText("desc_screenshotSaved"), 4f, false);
            }
        }

        private IEnumerator ShareChore(Texture2D texture, string shareText)
        {
            yield return WaitFor.Update();

            // The PNG is written under a fixed name in the temporary cache, so each share
            // overwrites the previous file.
            string imagePath = PathEx.Combine(Application.temporaryCachePath, "sharedImage.png");
            File.WriteAllBytes(imagePath, texture.EncodeToPNG());

            NativeShare share = new NativeShare();
            share.AddFile(imagePath);

            if (shareText.IsNullOrEmpty() == false)
            {
                share.SetText(shareText);
            }

            share.Share();
            // The share is counted and a wardrobe refresh requested right after Share is called,
            // not once the user finishes; isProcessed is not set, so the preview reopens after the
            // one-second wait.
            UserRecord.Increase(UserRecordType.ShareSnapshot, 1);
            new WardrobeCanvasController.RefreshCall().Dispatch();

            yield return WaitFor.Seconds(1.0f);
        }
    }
}
