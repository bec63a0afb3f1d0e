/*
 * Shows log output in an on-screen panel as a virtualized list. Entries come in through Log into a
 * queue guarded by lockObj. Update drains that queue only while the canvas is active, and AddLog
 * measures each entry and appends it to logItems with a running offset. UpdateText then fills a
 * fixed pool of Text objects, taken from the content's children, with the items around the visible
 * area. Scrollbar value 0 is treated as following the newest entry; dragging turns that off and
 * the button turns it back on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static Melvezo.InputAssistant;
using Melvezo;

public class LogCanvasController : Module, Melvezo.Logger.IOutput
{
    public struct LogData
    {
        public string Text;
        public Melvezo.LogLevel Level;
    }

    public struct LogItem
    {
        /// <summary>
        /// Offset of the item's bottom edge from the top of the content, i.e. the sum of all
        /// heights up to and including this item.
        /// </summary>
        public float Position;
        public float Size;
        public string Text;
        public Melvezo.LogLevel Level;
    }

    [SceneObject("UIRoot/LogCanvas")]
    RectTransform canvasTr;
    [SceneObject("UIRoot/LogCanvas/Viewport")]
    RectTransform viewportTr;
    [SceneObject("UIRoot/LogCanvas/Content")]
    RectTransform contentTr;
    [SceneObject("UIRoot/LogCanvas/ScrollbarVertical")]
    Scrollbar scrollbar;
    [SceneObject("UIRoot/LogCanvas/AutoScrollButton")]
    Button autoScrollButton;
    bool autoScroll;

    /// <summary>
    /// Guards logs, because Log fills it while Update drains it.
    /// </summary>
    object lockObj = new object();
    TextGenerator textGenerator;
    TextGenerationSettings textGenerationSettings;
    float lastPosition = 0;

    /// <summary>
    /// Pending entries not yet measured; they build up while the canvas is hidden, because Update
    /// skips draining until it is shown.
    /// </summary>
    List<LogData> logs = new List<LogData>();
    /// <summary>
    /// Fixed pool of Text components reused for whichever items are in view; its size is the number
    /// of children under Content.
    /// </summary>
    List<Text> texts = new List<Text>();
    List<LogItem> logItems = new List<LogItem>();

    int testLogCount = 0;

    public override void OnRegistered()
    {
        canvasTr.SetActive( GameSystem.IsConfigOn("ShowLogPanel") );

        for (int i = 0; i < contentTr.childCount; i++) {
            var tr = contentTr.GetChild(i);
            tr.SetActive(false);
            Text text = tr.GetComponent<Text>();
            texts.Add( text );
        }

        autoScroll = true;
        autoScrollButton.SetActive(false);

        textGenerator = new TextGenerator();
        // Needs at least one Text child under Content; its settings at the viewport's width are
        // used to measure every log's height.
        textGenerationSettings = texts[0].GetGenerationSettings(new Vector2(viewportTr.rect.width, 0));
        lastPosition = 0f;

        // Past entries kept by StorageLogOutput are replayed before this output is registered with
        // the logger.
        CollectPassedByLog();
        GameSystem.Logger.AddOutput<LogCanvasController>(this);
    }

    public override void Update() {

        if (!canvasTr.GetActiveSelf())
        {
            return;
        }

        lock (lockObj)
        {
            foreach (var item in logs)
            {
                AddLog(item.Text, item.Level);
            }

            logs.Clear();
        }
    }

    public override void OnUnregistering()
    {
        GameSystem.Logger.RemoveOutput(this);
        texts.Clear();
        logItems.Clear();
    }

    public LogLevel OutputLevel { get; set; }
    public ILogFormatter Formatter { get; set; }

    public void Log(LogEntry entry)
    {
        lock (lockObj) { 
            logs.Add(new LogData { Text = entry.Message, Level = entry.Level });

            if (entry.Kind == LogKind.Exception)
            {
                // For exceptions, the stack trace becomes its own entry at the same level, right
                // after the message.
                logs.Add(new LogData { Text = entry.Stacktrace, Level = entry.Level });
            }
        }
    }

    public void Cleanup() { }

    [Handler]
    void Handler(LoadingController.Completed msg)
    {
        // The loading hid every canvas of the UI root, this one too.
        if (GameSystem.IsConfigOn("ShowLogPanel"))
        {
            canvasTr.SetActive(true);
            UpdateText();
        }
    }

    [DevCommand("MT", "Log 보기")]
    void ToggleLog()
    {
        canvasTr.ToggleActive();
        UpdateText();
    }

    [DevCommand("MT", "테스트 로그")]
    void TestLog()
    {
        Debug.Log("TEST LOG~!! " + testLogCount);
        testLogCount++;
    }

    [Handler("LogCanvas/ScrollbarVertical")]
    void Handler(FloatValueChanged msg)
    {
        // While auto-scroll is on, any move away from 0 is snapped back so the panel keeps
        // following new lines.
        if (autoScroll == true && !Mathf.Approximately(msg.Value, 0f) )
        {
            scrollbar.value = 0f;
        }

        UpdateText();
    }

    [Handler("LogCanvas/ScrollbarVertical")]
    void Handler(DragAssistant.BeginDragged msg)
    {
        autoScrollButton.SetActive(true);
        autoScroll = false;
    }

    [Handler("LogCanvas/AutoScrollButton")]
    void Handler(Clicked msg)
    {
        autoScrollButton.SetActive(false);
        scrollbar.value = 0f;
        autoScroll = true;
    }

    void CollectPassedByLog()
    {
        StorageLogOutput storage = GameSystem.Logger.FindOutput<StorageLogOutput>();
        if (storage == null) return;
        for (int i=0; i< storage.Entries.Count; i++)
        {
            var item = storage.Entries.GetLine(i);
            AddLog(item.Message, item.Level);
        }
    }

    void AddLog(string log, Melvezo.LogLevel logLevel) {

        // Auto-scroll is re-derived on every entry: if the user has scrolled away from 0, new
        // lines no longer pull the view down.
        autoScroll = Mathf.Approximately(scrollbar.value, 0f );

        float size = textGenerator.GetPreferredHeight(log, textGenerationSettings);
        lastPosition += size;

        LogItem item = new LogItem
        {
            Position = lastPosition,
            Size = size,
            Text = log,
            Level = logLevel
        };

        // Content height always equals the total height of all items, which UpdateText uses to
        // place each text.
        contentTr.sizeDelta = contentTr.sizeDelta.OverrideY(lastPosition);
        logItems.Add(item);

        if (autoScroll)
        {
            scrollbar.value = 0f;
            UpdateText();
        }
    }

    void UpdateText()
    {
        if (!canvasTr.GetActiveSelf())
        {
            return;
        }

        if (logItems.Count == 0)
        {
            return;
        }

        // myTop is the content offset at the viewport's lower edge. The loop finds the last item
        // ending above it, and starts one item past that, clamped to the newest.
        var myTop = viewportTr.rect.height + contentTr.anchoredPosition.y;
        int startFromIndex = 0;
        //high -> low;
        for (int i= logItems.Count - 1; i >= 0; i--)  {
            if (logItems[i].Position < myTop ) {
                startFromIndex = Mathf.Clamp(i + 1, 0, logItems.Count - 1);
                break; 
            }
        }
        for (int i=0; i<texts.Count; i++)
        {
            var text = texts[i];
            // Pool entry i shows item startFromIndex − i, walking toward older items. For example,
            // with offsets 20, 40, 60, 80 and myTop 50, item 1 is the last one above it, so the
            // start is 2. Text 0 then shows item 2, text 1 item 1, text 2 item 0, and later texts
            // are hidden.
            if ( (startFromIndex - i) < 0 )
            {
                text.SetActive(false);
                continue;
            }
            var item = logItems[startFromIndex - i];
            text.SetText(item.Text);
            // Anchors from the top so the item's bottom edge lands at its Position.
            text.rectTransform.anchoredPosition = new Vector2(0, contentTr.rect.height - item.Position);
            text.rectTransform.sizeDelta = text.rectTransform.sizeDelta.OverrideY(item.Size);

            switch(item.Level)
            {
                case Melvezo.LogLevel.Info:
                    text.color = Color.white;
                    break;
                case Melvezo.LogLevel.Warning:
                    text.color = Color.yellow;
                    break;
                // Levels other than Info and Warning are drawn in red.
                default:
                    text.color = Color.red;
                    break;
            }

            text.SetActive(true);
        }
    }
}
