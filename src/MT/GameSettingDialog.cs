/*
 * Runs the settings popup. DialogShowCall spawns the dialog prefab into the custom dialog canvas,
 * fills its controls from storage and sound state, and zooms it in. Toggle and click messages are
 * acted on only when they come from this dialog's own children, matched by object name. dialogTr
 * is the shared state: non-null means open, and it stays set until the zoom-out has finished and
 * the prefab is back in the pool. chore holds the open or close animation, and clicks are ignored
 * while it runs.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The settings popup on UIRoot/CustomDialogCanvas: BGM, sound, haptics and push toggles, the
    /// language buttons (one per LangCode), purchase restore, help centre, the BGM player, the
    /// official page, logout and account deletion (each asked first).
    /// </summary>
    public class GameSettingDialog : Module
    {
        public class DialogShowCall : MessageBase { }

        /// <summary>
        /// Address opened by the official page button.
        /// </summary>
        private const string OFFICIAL_FACEBOOK_URL = "https://www.facebook.example/official";

        [Injection]
        private ToyModule toyModule;
        [Injection]
        private LogoutModule logoutModule;
        [Requirement]
        private BGMPlayerCanvasController bgmPlayer;
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        private RectTransform dialogTr;
        private Chore chore;

        public bool IsActive()
        {
            return dialogTr != null;
        }

        public static void OpenOfficialFacebookUrl()
        {
            Application.OpenURL(OFFICIAL_FACEBOOK_URL);
        }

        /// <summary>
        /// On unregistering the dialog is destroyed rather than pooled, and a running open or close
        /// animation is cancelled first.
        /// </summary>
        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
            if (dialogTr != null)
                UnityEngine.Object.Destroy(dialogTr.gameObject);
            dialogTr = null;
        }

        [Handler]
        private void Handler(DialogShowCall msg)
        {
            // A second request is ignored while open or still closing, because dialogTr is only
            // cleared at the end of the close animation.
            if (IsActive())
                return;
            canvasTr.SetActive(true);
            dialogTr = PrefabPool.Spawn("UI/GameSettingDialog", canvasTr, "GameSettingDialog").transform.RectTransform();
            Refresh();
            SoundModule.PlaySound("PopupOpen");
            chore = Chore.Execute(DialogAnimation.ZoomIn(dialogTr, backgroundCg, true));
        }

        private void Refresh()
        {
            // The sound toggles show the inverse of the mute flags, so on means playing; the push
            // toggle maps directly.
            Toggle("BGMToggle").isOn = !SoundModule.IsBGMMute;
            Toggle("SoundToggle").isOn = !SoundModule.IsSoundMute;
            Toggle("HapticToggle").isOn = !BasicStorage.HapticMute;
            Toggle("PushToggle").isOn = BasicStorage.IsLocalPushEnabled;
            var current = BasicStorage.GetLangCode().ToString();
            // Each child of Language is named after a LangCode value; only the one matching the
            // stored code shows its Selected mark.
            foreach (var button in dialogTr.FindChildByPath<RectTransform>("Language").FindChilds<RectTransform>())
                button.FindChildByPath<RectTransform>("Selected").SetActive(button.name == current);
        }

        private Toggle Toggle(string name)
        {
            return dialogTr.FindChildByPath<Toggle>(name);
        }

        [Handler]
        private void Handler(InputAssistant.BoolValueChanged msg)
        {
            // Only direct children of this dialog pass, so toggles with the same names elsewhere
            // are not handled here.
            if (!IsActive() || msg.GameObject.transform.parent != dialogTr)
                return;
            switch (msg.GameObject.name)
            {
                case "BGMToggle":
                    // A toggle set on means not muted, so the mute value sent is the opposite.
                    new SoundModule.MuteBGMCall { Value = !msg.Value }.Dispatch();
                    break;
                case "SoundToggle":
                    new SoundModule.MuteSoundCall { Value = !msg.Value }.Dispatch();
                    break;
                case "HapticToggle":
                    BasicStorage.HapticMute = !msg.Value;
                    StorageModule.Save<BasicStorage>();
                    break;
                case "PushToggle":
                    BasicStorage.IsLocalPushEnabled = msg.Value;
                    StorageModule.Save<BasicStorage>();
                    break;
            }
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // && binds tighter than ||, so clicks are dropped while the open or close animation is
            // still executing.
            if (!IsActive() || chore != null && chore.IsExecuting || msg.GameObject == null)
                yield break;
            var tr = msg.GameObject.transform;
            LangCode code;
            // Language buttons sit one level deeper, under Language; a name that does not parse as
            // a LangCode falls through to the checks below.
            if (tr.parent != null && tr.parent.name == "Language" && tr.parent.parent == dialogTr && Enum.TryParse(tr.name, out code))
            {
                SoundModule.PlaySound("ButtonClick");
                // The choice is saved, the text language and the toy module's locale are switched,
                // and Refresh moves the Selected mark.
                BasicStorage.LangCode = code.ToString();
                StorageModule.Save<BasicStorage>();
                I18N.ChangeLanguage(code);
                toyModule.SetLocale(I18N.GetNPLocale(code));
                Refresh();
                yield break;
            }
            if (tr.parent != dialogTr)
                yield break;
            switch (tr.name)
            {
                case "RestoreButton":
                    SoundModule.PlaySound("ButtonClick");
                    // The handler waits for the restore reply before it finishes.
                    yield return WaitFor.Reply(new BillingModule.RestoreReq { ProcessDialog = true });
                    break;
                case "HelpButton":
                    SoundModule.PlaySound("ButtonClick");
                    toyModule.ShowHelpCenter();
                    break;
                case "BGMPlayerButton":
                    SoundModule.PlaySound("ButtonClick");
                    bgmPlayer.Open();
                    break;
                case "FacebookButton":
                    SoundModule.PlaySound("ButtonClick");
                    OpenOfficialFacebookUrl();
                    break;
                case "LogoutButton":
                case "DeleteAccountButton":
                    SoundModule.PlaySound("ButtonClick");
                    // Logout and deletion share one confirm flow; only the message key and the
                    // flag passed to Logout differ.
                    bool unregister = tr.name == "DeleteAccountButton";
                    var ask = BasicDialog.Show(string.Empty, I18N.GetText(unregister ? "desc_deleteAccount" : "desc_logout"),
                        I18N.GetText("btn_yes"), I18N.GetText("btn_no"));
                    yield return ask.WaitForClose();
                    if (ask.IsConfirmed)
                    {
                        // Closing is started before logout is awaited; the close runs in its own
                        // chore alongside.
                        Close();
                        yield return logoutModule.Logout(unregister);
                    }
                    break;
                case "CloseButton":
                    SoundModule.PlaySound("ButtonClick");
                    Close();
                    break;
            }
        }

        [Handler]
        private void Handler(BackKeyModule.CloseCostumDialogCall msg)
        {
            Close();
        }

        private void Close()
        {
            // A repeated Close during the zoom-out cancels it and starts it over, since dialogTr
            // stays set until CloseChore ends.
            if (!IsActive())
                return;
            SoundModule.PlaySound("PopupClose");
            Smart.Cleanup(ref chore);
            chore = Chore.Execute(CloseChore());
        }

        private IEnumerator CloseChore()
        {
            yield return DialogAnimation.ZoomOut(dialogTr, backgroundCg, true);
            // The canvas is hidden only after the prefab is back in the pool and dialogTr is
            // cleared.
            PrefabPool.Despawn(dialogTr.gameObject);
            dialogTr = null;
            canvasTr.SetActive(false);
        }
    }
}
