/*
 * Drives the dialog, transition and input-block modules against a canvas tree built by hand under
 * UIRoot. Run builds that tree, starts GameSystem, adds a Driver object that pumps the GameSystem
 * frame phases, and registers the three modules and a Listener. The listener's handlers append to
 * a static log. Each test then advances frames with PlayerLoop.RunFrames and presses objects
 * through Click. It checks module state and the order of logged messages, and Run tears everything
 * down whether the test passes or throws.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    /// <summary>
    /// Shares the Global collection with TownTests so the two never touch GameSystem at the same
    /// time.
    /// </summary>
    [Collection("Global")]
    public class UITests
    {
        /// <summary>
        /// Static so the Listener's handlers can reach it; Run clears it first, so each test sees
        /// only its own messages.
        /// </summary>
        static readonly List<string> log = new List<string>();

        /// <summary>
        /// Each Unity frame runs the GameSystem phases in a fixed order: Update, then LastUpdate,
        /// and later in that frame LateUpdate, then EndFrame. Without this object no module
        /// advances while frames run.
        /// </summary>
        public class Driver : MonoBehaviour
        {
            void Update()
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
            }

            void LateUpdate()
            {
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
            }
        }

        public class Listener
        {
            /// <summary>
            /// The Handler methods are overloads told apart by message type and take effect once
            /// RegisterObject registers the listener. Dialog entries use the prefab name, such as
            /// "opened UI/CloseableDialog".
            /// </summary>
            [Handler] void H(Dialog.Opened m) { log.Add("opened " + m.Dialog.PrefabName); }
            [Handler] void H(Dialog.Confirmed m) { log.Add("confirmed " + m.Dialog.PrefabName); }
            [Handler] void H(Dialog.Canceled m) { log.Add("canceled " + m.Dialog.PrefabName); }
            [Handler] void H(Dialog.Closed m) { log.Add("closed " + m.Dialog.PrefabName); }
            [Handler] void H(TransitionModule.Ended m) { log.Add("ended"); }
            [Handler] void H(InputBlockModule.ButtonClicked m) { log.Add("block button"); }
        }

        /// <summary>
        /// Walks the slash-separated path from root, reusing a child of the same name or creating
        /// one. Missing intermediate objects get only a RectTransform, and only a newly created
        /// last object gets the given types. For "TransitionCanvas/Foreground", TransitionCanvas is
        /// created bare and Foreground gets Image and InputAssistant. If the last object already
        /// exists, its components are left unchanged, and the returned object is always the last
        /// one on the path.
        /// </summary>
        static GameObject Add(GameObject root, string path, params System.Type[] types)
        {
            var parent = root.transform;
            var names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                var child = parent.Find(names[i]);
                if (child == null)
                {
                    var go = new GameObject(names[i], i == names.Length - 1 ? types : new[] { typeof(RectTransform) });
                    // With worldPositionStays false the new child keeps its local position and
                    // scale under the parent.
                    go.transform.SetParent(parent, false);
                    child = go.transform;
                }
                parent = child;
            }
            return parent.gameObject;
        }

        /// <summary>The canvases of the main scene that the dialogs, transitions and blocks use.</summary>
        static void Run(System.Action test)
        {
            log.Clear();
            var root = new GameObject("UIRoot", typeof(RectTransform), typeof(Canvas));
            Add(root, "DialogCanvas", typeof(RectTransform), typeof(Canvas));
            // Background and Touch start inactive; the dialog tests expect Background to become
            // active while a dialog is shown and inactive again once it closes.
            Add(root, "DialogCanvas/Background", typeof(RectTransform), typeof(CanvasGroup)).SetActive(false);
            Add(root, "DialogCanvas/Touch", typeof(RectTransform), typeof(Image), typeof(InputAssistant)).SetActive(false);
            Add(root, "TransitionCanvas/Foreground", typeof(RectTransform), typeof(Image), typeof(InputAssistant));
            Add(root, "TransitionCanvas/Foreground/Focus", typeof(RectTransform));
            Add(root, "TransitionCanvas/Notice", typeof(RectTransform), typeof(Text));
            Add(root, "TransitionCanvas/IllustrationBoard", typeof(RectTransform));
            Add(root, "TransitionCanvas/IllustrationNotice", typeof(RectTransform));
            Add(root, "InputBlockCanvas/Blocker", typeof(RectTransform), typeof(Image));
            Add(root, "InputBlockCanvas/Background", typeof(RectTransform));
            Add(root, "InputBlockCanvas/Waiting", typeof(RectTransform));
            Add(root, "InputBlockCanvas/MessageText", typeof(RectTransform), typeof(Text));
            // The block button carries a Button and an InputAssistant so Click can press it; its
            // handler message shows up as "block button" in the log.
            Add(root, "InputBlockCanvas/Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(InputAssistant));
            Add(root, "InputBlockCanvas/Button/Text", typeof(RectTransform), typeof(Text));
            // The whole UIRoot tree already exists when GameSystem starts and the modules are
            // registered.
            GameSystem.Initialize();
            var driver = new GameObject("Driver", typeof(Driver));
            try
            {
                GameSystem.RegisterModule(new InputBlockModule());
                GameSystem.RegisterModule(new TransitionModule());
                GameSystem.RegisterModule(new DialogModule());
                GameSystem.RegisterObject(new Listener());
                test();
            }
            finally
            {
                // The static transition flag is cleared so a transition left running does not
                // carry into the next test.
                TransitionManager.OnTransition = false;
                // The driver goes before Cleanup so no further frame phases run against a
                // torn-down GameSystem; UIRoot, with all its children, is destroyed last.
                Object.DestroyImmediate(driver);
                GameSystem.Cleanup();
                Object.DestroyImmediate(root);
            }
        }

        static string Click(string path)
        {
            // Paths are given relative to UIRoot; the tests treat a null result from Execute as a
            // successful click.
            return PlayerLoop.Execute("click UIRoot/" + path);
        }

        [Fact]
        public void TodoListRowsAddedTogetherAllComeInWhole()
        {
            Run(() =>
            {
                var dialog = Object.Instantiate(Resources.Load<GameObject>("Town/TownStoryDialogV2"), GameObject.Find("UIRoot").transform);
                var list = dialog.GetComponentInChildren<MT.ListViewTownStoryV2>(true);
                list.gameObject.SetActive(true);
                list.Init();
                var rows = new List<MT.ListViewTownStoryDescriptionV2>();
                for (int i = 0; i < 3; i++)
                    rows.Add(new MT.ListViewTownStoryDescriptionV2 { IsCompleteItem = true });
                // Adding the three rows runs as a Chore, and 180 frames are left for its
                // animation. Each row must then be fully opaque, at unit scale and at y = -100
                // times its index: 0, -100 and -200.
                Chore.Execute(list.AddItemWithAnimation(rows));
                PlayerLoop.RunFrames(180);
                for (int i = 0; i < 3; i++)
                {
                    var row = list.GetItemComponent(i);
                    Assert.Equal(1f, row.GetComponent<CanvasGroup>().alpha);
                    Assert.Equal(Vector3.one, row.transform.localScale);
                    Assert.Equal(-100f * i, row.RectTransform.anchoredPosition.y);
                }
            });
        }

        [Fact]
        public void DialogOpensFromItsPrefabAndItsButtonAnswersAndClosesIt()
        {
            Run(() =>
            {
                var dialog = ClosableDialog.Show("Title", "Body", "OK");
                Assert.Same(dialog, DialogModule.CurrentDialog);
                Assert.Equal("OK", dialog.Tr.FindChildByPath<Text>("OkButton/Text").text);
                Assert.Equal("Body", dialog.Tr.FindChildByPath<Text>("DescText").text);
                // Show makes the dialog current at once, but it takes no input until its opening
                // has run for some frames.
                Assert.False(dialog.IsInteractable);

                PlayerLoop.RunFrames(30);
                Assert.True(dialog.IsInteractable);
                Assert.True(GameObjectEx.Find("UIRoot/DialogCanvas/Background").activeSelf);
                Assert.Null(Click("DialogCanvas/CloseableDialog/OkButton"));
                Assert.True(dialog.IsConfirmed);
                Assert.Equal(DialogConfirmType.Ok, dialog.ConfirmType);
                // The answer is given once: a click during the closing is refused.
                Click("DialogCanvas/CloseableDialog/CloseButton");
                Assert.False(dialog.IsCanceled);

                PlayerLoop.RunFrames(30);
                Assert.True(dialog.IsClosed);
                Assert.False(dialog.Tr.gameObject.activeSelf);
                Assert.Null(DialogModule.CurrentDialog);
                Assert.Null(PlayerLoop.FindActive("UIRoot/DialogCanvas/CloseableDialog"));
                Assert.False(GameObjectEx.Find("UIRoot/DialogCanvas/Background").activeSelf);
                // The refused close adds no "canceled" entry, so exactly three messages are
                // logged.
                Assert.Equal(new[] { "opened UI/CloseableDialog", "confirmed UI/CloseableDialog", "closed UI/CloseableDialog" }, log);
            });
        }

        [Fact]
        public void DialogsWaitInTurnChildrenOpenOnTopAndOnlyTheTopCanBeTouchedAway()
        {
            Run(() =>
            {
                var first = ClosableDialog.Show("", "first", "OK", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                // A plain Show while a dialog is open goes into the queue and stays inactive; the
                // child shown next with AutoCloseChildDialog bypasses the queue and becomes
                // current.
                var queued = ClosableDialog.Show("queued", "OK");
                var module = GameSystem.FindModule<DialogModule>();
                Assert.Equal(1, module.GetQueueLength());
                Assert.False(queued.Tr.gameObject.activeSelf);

                var child = BasicDialog.Show("", "child", "OK", "No", DialogOptions.AutoCloseChildDialog);
                Assert.Same(child, DialogModule.CurrentDialog);
                PlayerLoop.RunFrames(30);
                // The touch around the child is not its cancel, and does not reach the first.
                Assert.Null(Click("DialogCanvas/Touch"));
                Assert.False(child.IsCanceled || first.IsCanceled);
                Assert.Null(Click("DialogCanvas/BasicDialog/CancelButton"));
                Assert.Equal(DialogCancelType.Cancel, child.CancelType);
                PlayerLoop.RunFrames(30);
                Assert.Same(first, DialogModule.CurrentDialog);

                // With the child gone, the first dialog is on top again, and its
                // CancelWhenTouchOutside option turns the touch into a Background cancel.
                Assert.Null(Click("DialogCanvas/Touch"));
                Assert.Equal(DialogCancelType.Background, first.CancelType);
                PlayerLoop.RunFrames(30);
                // Closing the first dialog opens the queued one and empties the queue.
                Assert.Same(queued, DialogModule.CurrentDialog);
                Assert.Equal(0, module.GetQueueLength());
                Assert.True(queued.IsOpened);
                // Entry 0, the first dialog's own "opened", is skipped; the queued dialog logs its
                // "opened" only after the first closes.
                Assert.Equal(new[]
                {
                    "opened UI/BasicDialog", "canceled UI/BasicDialog", "closed UI/BasicDialog",
                    "canceled UI/CloseableDialog", "closed UI/CloseableDialog", "opened UI/CloseableDialog",
                }, log.GetRange(1, 6));
            });
        }

        [Fact]
        public void DialogWithoutAutoCloseStaysUntilClosedAndTakesInputAgainAfterReset()
        {
            Run(() =>
            {
                // With a single button label the cancel button stays hidden, and without AutoClose
                // a confirmed dialog stays open but takes no more input.
                var dialog = BasicDialog.Show("", "text", "OK", DialogOptions.None);
                Assert.False(dialog.Tr.FindChildByPath<RectTransform>("CancelButton").gameObject.activeSelf);
                PlayerLoop.RunFrames(30);
                Click("DialogCanvas/BasicDialog/OkButton");
                PlayerLoop.RunFrames(30);
                Assert.True(dialog.IsConfirmed);
                Assert.False(dialog.IsClosing || dialog.IsClosed);
                Assert.False(dialog.IsInteractable);

                // ResetInput makes the confirmed dialog take input again; only Close closes it.
                dialog.ResetInput();
                Assert.True(dialog.IsInteractable);
                dialog.Close();
                PlayerLoop.RunFrames(30);
                Assert.True(dialog.IsClosed);
            });
        }

        [Fact]
        public void TransitionCoversTheScreenThenUncoversItAndReleasesItsInputBlock()
        {
            Run(() =>
            {
                var module = GameSystem.FindModule<TransitionModule>();
                var foreground = GameObjectEx.Find("UIRoot/TransitionCanvas/Foreground");
                // The transition runs as a Chore. After one frame the module is in TransitionOut
                // with the foreground shown and no dark time counted yet; after 60 frames the
                // cover is opaque and input stays blocked.
                var on = Chore.Execute(TransitionManager.TransitionOnWithInputBlock("wait", TransitionType.Fade));
                PlayerLoop.RunFrames(1);
                Assert.Equal(TransitionState.TransitionOut, module.State);
                Assert.True(foreground.activeSelf);
                Assert.Equal(0f, TransitionManager.GetDarkElapsedTime());

                PlayerLoop.RunFrames(60);
                Assert.True(on.IsDone);
                Assert.Equal(TransitionState.TransitionOn, module.State);
                Assert.Equal(1f, foreground.GetComponent<Image>().color.a);
                Assert.True(0f < TransitionManager.GetDarkElapsedTime());
                Assert.True(GameObjectEx.Find("UIRoot/InputBlockCanvas").activeSelf);

                // TransitionOff releases the input block at once, before the uncover fade has
                // finished.
                TransitionManager.TransitionOff();
                Assert.False(GameObjectEx.Find("UIRoot/InputBlockCanvas").activeSelf);
                PlayerLoop.RunFrames(60);
                Assert.Equal(TransitionState.TransitionOff, module.State);
                Assert.False(foreground.activeSelf);

                // A flash covers and uncovers at once, and ends once.
                TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);
                PlayerLoop.RunFrames(30);
                Assert.Equal(TransitionState.TransitionOff, module.State);
                // The log is cleared only by Run, so the covering and the uncovering account for
                // the first two "ended" entries and the single out-in flash for the third.
                Assert.Equal(new[] { "ended", "ended", "ended" }, log);
            });
        }

        [Fact]
        public void InputBlockHoldsUntilAllowedAndShowsItsSignsLater()
        {
            Run(() =>
            {
                var canvas = GameObjectEx.Find("UIRoot/InputBlockCanvas");
                var background = GameObjectEx.Find("UIRoot/InputBlockCanvas/Background");
                InputBlockModule.Block();
                // Two Block calls show the canvas at once, but the Background sign appears only
                // after some frames. One Allow then hides the canvas even though Block was called
                // twice.
                InputBlockModule.Block("Loading", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
                Assert.True(canvas.activeSelf);
                Assert.False(background.activeSelf);
                PlayerLoop.RunFrames(40);
                Assert.True(background.activeSelf);
                Assert.Equal("Loading", GameObjectEx.Find<Text>("UIRoot/InputBlockCanvas/MessageText").text);

                InputBlockModule.Allow();
                Assert.False(canvas.activeSelf);

                // This block carries a "Cancel" button, and clicking it sends ButtonClicked,
                // logged as "block button".
                InputBlockModule.Block("Slow", "Cancel", InputBlockModule.Style.Background, false);
                Assert.Null(Click("InputBlockCanvas/Button"));
                Assert.Equal(new[] { "block button" }, log);
                InputBlockModule.Block();
                // Allow(true) closes the canvas again after a further plain Block.
                InputBlockModule.Allow(true);
                Assert.False(canvas.activeSelf);
            });
        }
    }
}
