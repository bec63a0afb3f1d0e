using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The debug menu (config DebugMenu): its button opens a list of the registered dev commands,
    /// one button each; a pick runs the command and closes the list.
    /// </summary>
    public class DebugMenuCanvasController : Module
    {
        public class CloseCall : MessageBase { }

        [Prefab("UI/DebugMenuCanvas", "UIRoot", "DebugMenuCanvas")]
        private RectTransform canvasTr;

        private RectTransform panelTr;
        private RectTransform contentTr;
        private RectTransform itemTemplate;
        private readonly List<DevCommandManager.Command> shown = new List<DevCommandManager.Command>();

        public override void OnRegistered()
        {
            canvasTr.SetActive(GameSystem.CommandManager.IsEnabled);
            panelTr = canvasTr.FindChildByPath<RectTransform>("Panel");
            contentTr = panelTr.FindChildByPath<RectTransform>("Content");
            itemTemplate = contentTr.FindChildByPath<RectTransform>("Item");
            itemTemplate.SetActive(false);
            panelTr.SetActive(false);
        }

        [Handler("DebugMenuCanvas/OpenButton")]
        private void Handler_Open(InputAssistant.Clicked msg)
        {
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
            if (msg.GameObject == null || msg.GameObject.transform.parent != contentTr || !msg.GameObject.name.StartsWith("Command")
                || !int.TryParse(msg.GameObject.name.Substring(7), out index) || index >= shown.Count)
                return;
            var command = shown[index];
            Close();
            GameSystem.CommandManager.Execute(command);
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
