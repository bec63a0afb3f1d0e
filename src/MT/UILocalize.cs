/*
 * Keeps a Unity UI Text showing the localized string for TextId, refreshing it on enable, on a
 * LanguageChanged message and whenever SetText assigns a new id.
 */
using Melvezo;
using static MT.Model.I18N;

namespace MT
{
    public class UILocalize : UnityComponent
    {
        public UnityEngine.UI.Text TargetText;
        public string TextId;

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateText();
        }

        [Melvezo.Handler]
        void Handler(LanguageChanged msg)
        {
            // Inactive objects are skipped here because OnEnable refreshes them once they become
            // active again.
            if (gameObject.activeInHierarchy)
            {
                UpdateText();
            }
        }

        public void SetText(string strKey)
        {
            TextId = strKey;
            UpdateText();
        }

        private void UpdateText()
        {
            // A missing target or an empty id only logs the object's path and returns, leaving the
            // text unchanged.
            if (!TargetText)
            {
                UnityEngine.Debug.LogFormat("UILocalize: TargetLabel is not set. {0}", transform.GetFullName());
                return;
            }

            if (string.IsNullOrEmpty(this.TextId))
            {
                UnityEngine.Debug.LogFormat("UILocalize: Id is not set. {0}", transform.GetFullName());
                return;
            }

            TextExForLocalize.SetLocalizedText(TargetText, TextId);
        }
    }
}
