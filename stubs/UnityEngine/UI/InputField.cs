// Stands in for the Unity engine (UI): UnityEngine.UI.InputField, a field that a click focuses and that shows typed text in its Text.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [SerializeField] Text m_TextComponent;
        [SerializeField] string m_Text = string.Empty;

        public Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? string.Empty;
                UpdateLabel();
            }
        }

        /// <summary>Whether it takes the keys typed now; a click on it gives it the focus, with all its text selected.</summary>
        public bool isFocused { get; private set; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
                isFocused = true;
        }

        /// <summary>The host's keyboard: the text typed while focused takes the place of the selected text, and the field lets go of the focus.</summary>
        internal bool Type(string typed)
        {
            if (!isFocused)
                return false;
            text = typed;
            isFocused = false;
            return true;
        }

        protected override void OnDisable()
        {
            isFocused = false;
            base.OnDisable();
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
        }
    }
}
