/*
 * Shows toast messages one at a time from a queue, reached through the static ShowMessage and
 * CancelAll, which do nothing when no module is registered. One chore, created once and restarted
 * whenever it is idle, slides the box in, waits, and slides it out for each queued message. It
 * hides the canvas when the queue is empty. isCanceled, set by a click or by CancelAll, cuts the
 * current wait short.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using static Melvezo.InputAssistant;
using MT;
using UnityEngine;
using UnityEngine.UI;

public class NotificationModule : Module
{
    [SceneObject("UIRoot/NotificationCanvas")]
    RectTransform               canvasTr;
    [SceneObject("UIRoot/NotificationCanvas/NotificationBox")]
    RectTransform               notificationBox;
    [SceneObject("UIRoot/NotificationCanvas/RaycastTarget")]
    GameObject                  raycastTarget;
    [SceneObject("UIRoot/NotificationCanvas/MessageText")]
    Text                        messageText;

    struct NotificationInfo
    {
        public string   Message;
        public float    Interval;
    }

    public bool DialogResult { get; protected set; }

    static NotificationModule instance;
    [Managed]
    Chore                       showMessageChore;
    Vector2                     notificationBoxPosition;
    Vector2                     notificationBoxHidePosition;
    List<NotificationInfo>      queue = new List<NotificationInfo>();
    /// <summary>
    /// Set false as each message starts. A click or a cancel sets it true, which ends that
    /// message's wait at once.
    /// </summary>
    bool                        isCanceled = true;

    public override void OnRegistered()
    {
        canvasTr.SetActive(false);
        this.showMessageChore = Chore.Create(ShowMessageChore);
        this.notificationBoxPosition = this.notificationBox.anchoredPosition;
        // Hidden y is −shown y + box height. For example, a box shown at y = 100 and 80 tall hides
        // at y = −20.
        this.notificationBoxHidePosition = new Vector2(0, -this.notificationBoxPosition.y + this.notificationBox.rect.size.y);

        NotificationModule.instance = this;
    }

    public override void OnUnregistering()
    {
        this.notificationBox.anchoredPosition = this.notificationBoxPosition;
        this.canvasTr.SetActive(false);

        // Only clears the static instance if it still points at this module, so a newer
        // registration is left alone.
        if (object.ReferenceEquals( NotificationModule.instance, this ))
            NotificationModule.instance = null;
    }

    [Handler]
    void Handler(ScreenshotModule.CaptureStart msg)
    {
        this.notificationBox.SetActive(false);
    }

    [Handler]
    void Handler(ScreenshotModule.CaptureEnd msg)
    {
        this.notificationBox.SetActive(true);
    }

    [Handler("NotificationCanvas/RaycastTarget")]
    void Handler(PointerClicked msg)
    {
        this.isCanceled = true;

    }

    IEnumerator ShowMessageChore()
    {
        this.canvasTr.SetActive(true);
        while (this.queue.Count > 0)
        {
            var info = this.queue[0];
            this.queue.RemoveAt(0);

            messageText.SetText(info.Message);
            this.isCanceled = false;
            // The click catcher stays off during the slide-in, so a message can only be dismissed
            // once it has fully arrived.
            this.raycastTarget.SetActive(false);

            TimeTracker tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);

                // LerpUnclamped lets the BackOut curve overshoot past the resting spot before it
                // settles; the exact position is set after the loop.
                this.notificationBox.anchoredPosition = Vector2.LerpUnclamped(notificationBoxHidePosition, notificationBoxPosition, t);
                yield return WaitFor.Update();
            }
            this.notificationBox.anchoredPosition = this.notificationBoxPosition;

            this.raycastTarget.SetActive(true);

            var waitStartTime = Time.time;
            // The display time is halved while more messages are queued. For example, a 4 s
            // message with one waiting is shown for 2 s.
            while (this.isCanceled == false && (Time.time - waitStartTime) < (info.Interval / (this.queue.Count > 0 ? 2f : 1f)))
            {
                yield return WaitFor.Update();
            }

            tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackIn(tracker.IntervalRate01);

                this.notificationBox.anchoredPosition = Vector2.LerpUnclamped(notificationBoxPosition, notificationBoxHidePosition, t);
                yield return WaitFor.Update();
            }
            this.notificationBox.anchoredPosition = this.notificationBoxHidePosition;
        }
        this.canvasTr.SetActive(false);
    }

    public static void ShowMessage(string message, float interval = 4.0f, bool clearQueue = false)
    {
        if (instance == null) return;
        instance.ShowMessageInternal(message, interval, clearQueue);
    }

    public static void CancelAll()
    {
        if (instance == null) return;
        instance.CancelAllInternal();
    }

    void ShowMessageInternal(string message, float interval, bool clearQueue)
    {
        if (clearQueue) CancelAllInternal();
        this.queue.Add(new NotificationInfo() { Message = message, Interval = interval });
        if (this.showMessageChore.IsExecuting == false)
        {
            // Reset is needed before Execute so the finished chore runs again from the start.
            this.showMessageChore.Reset();
            this.showMessageChore.Execute();
        }
    }

    /// <summary>
    /// Clears what is still waiting and cancels the current message, which then slides out; with
    /// clearQueue a new message follows it.
    /// </summary>
    void CancelAllInternal()
    {
        this.queue.Clear();
        isCanceled = true;
    }
}
