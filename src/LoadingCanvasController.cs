/*
 * Drives the loading screen's progress bar from the loading pipeline's messages. ProgressChore
 * waits in turn for DLCReady, BundleReady and Completed, raising targetPercent to 80, 99 and 100,
 * and shows an error and stops at the first failure. DownloadProgress messages move the target
 * within the download's 0–80 share. Update eases the shown curPercent toward targetPercent each
 * frame, and dispatches ProgressCompleted once the bar reaches exactly 100.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

public class LoadingCanvasController : Module
{
    [SceneObject("UIRoot")]
    CanvasScaler canvasScaler;
    [SceneObject("UIRoot/LoadingCanvas")]
    RectTransform canvasTr;
    [SceneObject("UIRoot/LoadingCanvas/ProgressBar")]
    Slider progressBar;
    [SceneObject("UIRoot/LoadingCanvas/ProgressBar/ProgressText")]
    Text progressText;
    [SceneObject("UIRoot/LoadingCanvas/ProgressBar/Icon")]
    RectTransform progressHandleIcon;
    [SceneObject("UIRoot/LoadingCanvas/MessageText")]
    Text messageText;
    [SceneObject("UIRoot/LoadingCanvas/ErrorMessage")]
    RectTransform errorMessageRootTr;
    [SceneObject("UIRoot/LoadingCanvas/ErrorMessageText")]
    Text errorMessageText;

    /// <summary>
    /// Share of the bar, in percent, given to the DLC download; bundle loading then fills up to 99
    /// and the final Completed message fills to 100.
    /// </summary>
    const float DOWNLOAD_PART = 80f;

    /// <summary>
    /// Percent actually drawn; it only ever moves up, so a lower targetPercent leaves the bar where
    /// it is.
    /// </summary>
    float curPercent;
    float targetPercent;


    public bool IsProgressCompleted { get; private set; }

    public class ProgressCompleted : MessageBase { }

    public override void OnRegistered()
    {
        AdjustScalerMode();
        canvasTr.SetActive(true);
        errorMessageRootTr.SetActive(false);
        progressBar.SetActive(true);
        Chore.Execute(ProgressChore);
    }

    public override void Update()
    {
        if (this.curPercent < this.targetPercent) {
            // The step speed is 24 times the remaining gap per second, but never below 400 percent
            // per second. For example, a gap of 80 gives 1920/s, about 32 per frame at 60 fps; a
            // gap of 5 gives only 120/s, so 400/s is used instead.
            var increment = (this.targetPercent - this.curPercent) * 24f;
            this.curPercent += Mathf.Max(increment, 400f) * Time.deltaTime;
            // Clamping to the target makes curPercent land exactly on 100, which the exact
            // equality test below relies on.
            this.curPercent = Mathf.Min(curPercent, this.targetPercent);
            this.SetProgress(this.curPercent);
        }

        // 게임 시작을 알림. 
        if (this.curPercent == 100f && this.IsProgressCompleted == false) {
            this.IsProgressCompleted = true;
            new ProgressCompleted().Dispatch();
        }
    }

    public override void OnUnregistering()
    {
        canvasTr.SetActive(false);
    }

    IEnumerator ProgressChore()
    {
        this.SetProgress(0f);
        messageText.SetText(String.Empty);
        // The three waits must arrive in this order; a failure at any step leaves the bar where it
        // was and shows the localized error instead.
        var wait01 = WaitFor.Message<LoadingController.DLCReady>();
        yield return wait01;
        if (wait01.Message.Success == false) {
            this.DisplayErrorMessage(I18N.GetText("desc_resourceDownloadFail"));
            yield break;
        }
        
        this.targetPercent = DOWNLOAD_PART;
        
        var wait02 = WaitFor.Message<LoadingController.BundleReady>();
        yield return wait02;
        if (wait02.Message.Success == false) {
            this.DisplayErrorMessage(I18N.GetText("desc_bundleLoadFail"));
            yield break;
        }

        // Stops short of 100 so completion is only signalled after the final Completed message
        // succeeds.
        this.targetPercent = 99;
        
        var wait03 = WaitFor.Message<LoadingController.Completed>();
        yield return wait03;
        if (wait03.Message.Success == false) {
            this.DisplayErrorMessage(I18N.GetText("desc_soundLoadFail"));
            yield break;
        }
        
        this.targetPercent = 100;
    }
    
    [Handler]
    void Handler(DLCModule.DownloadProgress msg)
    {
        // CurrentFileSequence is treated as 1-based, so the file's path is read from index
        // sequence − 1.
        var filePath = msg.DLC.Meta.Files[msg.CurrentFileSequence - 1].Path;
        if (GameSystem.IsConfigCase("Variant", "Live")) {
            // The Live config shows only a localized file counter, while other variants show the
            // DLC name, file path and byte counts with thousands grouping.
            this.messageText.SetText(String.Format(I18N.GetText("desc_downloadingDLC") + " {0}/{1}", 
                msg.CurrentFileSequence, msg.TotalFileCount));    
        } else {
            this.messageText.SetText(String.Format("DLC: {0}/{1} Count: {2}/{3} Size: {4:##,###}/{5:##,###}", 
                msg.DLC.Def.Name, filePath, msg.CurrentFileSequence, msg.TotalFileCount, msg.DownloadedSize, msg.TotalSize));
        }

        // Maps download bytes onto the 0–80 band, e.g. 40 of 100 units downloaded gives 80 × 40 /
        // 100 = 32 percent.
        this.targetPercent = DOWNLOAD_PART * msg.DownloadedSize / msg.TotalSize;
    }

    /// <summary>
    /// Sets the message line from outside; it does nothing when no LoadingCanvasController module
    /// is registered.
    /// </summary>
    public static void Show(string text)
    {
        var module = GameSystem.FindModule<LoadingCanvasController>();
        if (module == null) return;
        module.messageText.SetText(text);
        module.messageText.SetActive(true);
    }

    void AdjustScalerMode()
    {
        // 16:9 21:9 점보 기준
        float aspect = (float)Screen.width / Screen.height;
        // Both branches use a 1280×720 reference. A 4:3 screen (about 1.33) falls below the
        // threshold and uses Expand, while 16:9 (about 1.78) or wider keeps the full height by
        // matching on height only.
        if (aspect < 1.5555556f) {
            this.canvasScaler.referenceResolution = new Vector2(1280, 720);
            this.canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        } else {
            this.canvasScaler.referenceResolution = new Vector2(1280, 720);
            this.canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            this.canvasScaler.matchWidthOrHeight = 1f;
        }
    }

    void SetProgress(float percent)
    {
        this.progressBar.value = percent / 100.0f;
        this.progressText.SetText($"{(int)percent}%");
        // The handle icon turns −18 degrees per percent, so it makes one full turn every 20
        // percent.
        this.progressHandleIcon.localRotation = Quaternion.Euler(0f, 0f, -18f * percent);
    }

    void DisplayErrorMessage(string text)
    {
        errorMessageText.SetText(text);
        errorMessageRootTr.SetActive(true);
    }
}
