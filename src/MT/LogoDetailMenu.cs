/*
 * Runs the logo-position submenu of the screenshot detail menu. Its list items are named after the
 * LogoType values. Clicking an item, or calling SetupMenu, goes through ChangeLogo, which stores
 * the choice, dispatches SetLogoCall and refreshes the "Selected" highlight. Initialize and
 * OnCleanup both reset the choice to LeftDown.
 */
using Melvezo;
using static Melvezo.InputAssistant;

namespace MT
{
    public class LogoDetailMenu : ScreenshotDetailMenu
    {
        [PrefabPoolAttribute("UI/LogoMenu", "UIRoot/RunwayCanvas/ScreenshotMode/DetailMenu", "LogoMenu")]
        public override UnityEngine.RectTransform MenuTr { get; protected set; }
        [PrefabPoolAttribute("UI/LogoMenu", ChildPath="Viewport/List")]
        public override UnityEngine.RectTransform ItemListTr { get; protected set; }

        public enum LogoType
        {
            LeftDown,
            LeftUp,
            RightUp,
            RightDown
        }

        LogoType selectedLogo;

        public void Initialize()
        {
            BeginInitialize();
            MenuTr.anchoredPosition = UnityEngine.Vector2.zero;
            MenuTr.SetActive(true);

            selectedLogo = LogoType.LeftDown;
            // The selection is set between BeginInitialize and EndInitialize, so later setup sees
            // LeftDown.
            this.EndInitialize();

        }

        protected override void OnCleanup()
        {
            MenuTr.SetActive(false);
            selectedLogo = LogoType.LeftDown;
        }

        [Handler("LogoItem")]
        void Handler_LogoItem( Clicked msg )
        {
            // Clicking the already-selected item is ignored, so no duplicate SetLogoCall is sent.
            if (msg.GameObject.name == selectedLogo.ToString() ) return;
            ChangeLogo( msg.GameObject.name.ToEnum<LogoType>(false) );
        }

        public override void SetupMenu() {
            // Re-sends the current choice even if it is unchanged, so the logo matches the menu
            // when it opens.
            ChangeLogo(selectedLogo);
        }
        public override void UpdateListItems( bool updateScroll = false )
        {
            UnityEngine.RectTransform selectedItemTr = null;
            string itemName = selectedLogo.ToString();
            foreach( UnityEngine.Transform item in ItemListTr)
            {
                if (item.name == itemName)
                {
                    item.FindChildByName("Selected").SetActive(true);
                    selectedItemTr = item.RectTransform();

                } else item.FindChildByName("Selected").SetActive(false);
            }

            if (updateScroll)
            {

                if (selectedItemTr != null)
                {
                    // Scrolling to the selected item runs through DPC.Reserve with a 0.1 second
                    // delay. It only runs when an item matching the current choice exists.
                    DPC.Reserve(0.1f, () => { ScrollListToTarget(selectedItemTr);   });
                }
             }
        }

        void ChangeLogo( LogoType logoType )
        {
            this.selectedLogo = logoType;
            new RunwayCanvasController.SetLogoCall { LogoType = selectedLogo }.Dispatch();
            this.UpdateListItems();
        }
    }
}
