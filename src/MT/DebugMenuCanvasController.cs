/*
 * Runs the in-game debug menu. OnRegistered finds the canvas parts, hides the command panel and
 * the item template, and shows the open button only when the click bind is on. Opening the menu
 * copies each registered command into a button named "Command" plus its index. A click on one of
 * these is mapped back through shown to its command. The menu then closes and a chore asks for
 * each parameter before running the command. Update refreshes the FPS and memory readouts.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The debug menu (config DebugMenu): its button (shown with the click bind) opens a list of the
    /// registered dev commands, one button each; a pick closes the list, asks each parameter of the
    /// command in an InputDialog and runs it. The frame rate and memory show while UIOptions asks.
    /// </summary>
    public class DebugMenuCanvasController : Module
    {
        /// <summary>
        /// Any sender can post this message to close the command list.
        /// </summary>
        public class CloseCall : MessageBase { }

        [Prefab("UI/DebugMenuCanvas", "UIRoot", "DebugMenuCanvas")]
        private RectTransform canvasTr;

        private RectTransform panelTr;
        private RectTransform contentTr;
        private RectTransform itemTemplate;
        private Text fpsText;
        private Text memoryText;
        [Injection] private FpsModule fpsModule;
        [Managed] private Chore commandChore;
        /// <summary>
        /// The commands in the order their buttons were made; a button's index points into this
        /// list.
        /// </summary>
        private readonly List<DevCommandManager.Command> shown = new List<DevCommandManager.Command>();

        public override void OnRegistered()
        {
            // When the command manager is off, the whole canvas stays hidden.
            canvasTr.SetActive(GameSystem.CommandManager.IsEnabled);
            panelTr = canvasTr.FindChildByPath<RectTransform>("Panel");
            contentTr = panelTr.FindChildByPath<RectTransform>("Content");
            itemTemplate = contentTr.FindChildByPath<RectTransform>("Item");
            itemTemplate.SetActive(false);
            panelTr.SetActive(false);
            canvasTr.FindChildByPath<RectTransform>("OpenButton").SetActive(GameSystem.CommandManager.UseClickBind);
            fpsText = canvasTr.FindChildByPath<Text>("FpsText");
            memoryText = canvasTr.FindChildByPath<Text>("MemoryText");
        }

        public override void Update()
        {
            // Visibility follows UIOptions on every frame, but the text is rewritten only when the
            // frame rate has changed.
            fpsText.SetActive(UIOptions.ShowFps);
            memoryText.SetActive(UIOptions.ShowMemory);
            if (!fpsModule.FpsChanged)
                return;
            fpsText.text = string.Format("FPS {0:F1}", fpsModule.Fps);
            // Bytes are turned into megabytes: 52428800 bytes shows as "MEM 50.0MB".
            memoryText.text = string.Format("MEM {0:F1}MB", System.GC.GetTotalMemory(false) / (1024f * 1024f));
        }

        [Handler("DebugMenuCanvas/OpenButton")]
        private void Handler_Open(InputAssistant.Clicked msg)
        {
            // Close clears the previous buttons first, so opening the menu again does not add
            // duplicates.
            Close();
            var commands = GameSystem.CommandManager.Commands;
            for (int i = 0; i < commands.Count; i++)
            {
                var item = Object.Instantiate(itemTemplate, contentTr);
                item.name = "Command" + i;
                item.FindChildByPath<Text>("Text").text = "[" + commands[i].Category + "] " + commands[i].Name;
                item.SetActive(true);
                shown.Add(commands[i]);
            }
            panelTr.SetActive(true);
        }

        [Handler]
        private void Handler_Item(InputAssistant.Clicked msg)
        {
            int index;
            // This handler gets every click. It acts only on children of the content whose name is
            // "Command" followed by a number. The text after those seven letters is parsed as the
            // index, so "Command3" selects shown[3].
            if (msg.GameObject == null || msg.GameObject.transform.parent != contentTr || !msg.GameObject.name.StartsWith("Command")
                || !int.TryParse(msg.GameObject.name.Substring(7), out index) || index >= shown.Count)
                return;
            // The command is read before Close, because Close empties shown.
            var command = shown[index];
            Close();
            // The earlier chore is cleaned up before the new one is stored, so only one command is
            // being asked for at a time.
            Smart.Cleanup(ref commandChore);
            commandChore = Chore.Execute(AskAndExecute(command));
        }

        private IEnumerator AskAndExecute(DevCommandManager.Command command)
        {
            // Every argument is gathered as a string, one InputDialog per parameter and in
            // declared order. A command with no parameters runs at once.
            var parameters = command.Method.GetParameters();
            var args = new string[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var dialog = InputDialog.Show(command.Name, parameters[i].Name, "확인", "취소", DialogOptions.AutoClose);
                yield return DialogEx.WaitForClose(dialog);
                // Cancelling any prompt drops the whole command, and the values already entered
                // are discarded.
                if (!dialog.IsConfirmed)
                    yield break;
                args[i] = dialog.Input;
            }
            GameSystem.CommandManager.Execute(command, args);
        }

        [Handler("DebugMenuCanvas/Panel/CloseButton")]
        private void Handler_Close(InputAssistant.Clicked msg)
        {
            Close();
        }

        [Handler]
        private void Handler(CloseCall msg)
        {
            Close();
        }

        private void Close()
        {
            // Every child except the hidden template is destroyed, so the template stays available
            // for the next open.
            foreach (var child in contentTr.FindChilds<Transform>())
            {
                if (child != itemTemplate)
                    Object.Destroy(child.gameObject);
            }
            shown.Clear();
            panelTr.SetActive(false);
        }
    }
}
