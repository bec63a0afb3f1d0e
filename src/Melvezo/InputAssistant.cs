using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melvezo
{
    /// <summary>
    /// Put on a UI object: its pointer events and value changes are dispatched as messages whose
    /// filter is the object's path, to the DispatcherNodeComponents above it and then to all.
    /// A Button's Clicked comes from its onClick, so only while it is interactable.
    /// An object that the code names by its data (a list item named "jerome" or "Street") has the
    /// name its handlers know it by (such as "CharacterShortcut" or "BackgroundItem") set in its view
    /// as pathName, and that name ends the path instead of its own.
    /// </summary>
    public class InputAssistant : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IScrollHandler
    {
        public abstract class PointerMessage : MessageBase
        {
            public GameObject GameObject;
            public PointerEventData Data;
        }

        public class Clicked : PointerMessage
        {
        }

        public class PointerClicked : PointerMessage
        {
        }

        public class PointerDown : PointerMessage
        {
        }

        public class PointerUp : PointerMessage
        {
        }

        public class Scrolled : PointerMessage
        {
        }

        public class BoolValueChanged : MessageBase
        {
            public GameObject GameObject;
            public bool Value;
        }

        public class FloatValueChanged : MessageBase
        {
            public GameObject GameObject;
            public float Value;
        }

        [SerializeField]
        private string pathName;

        private readonly NodeForwarder forwarder = new NodeForwarder();
        private Button button;

        void Awake()
        {
            forwarder.Setup(this);
            button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(() => Send(new Clicked { GameObject = gameObject }));

            var toggle = GetComponent<Toggle>();
            if (toggle != null)
                toggle.onValueChanged.AddListener(v => Send(new BoolValueChanged { GameObject = gameObject, Value = v }));
            var scrollbar = GetComponent<Scrollbar>();
            if (scrollbar != null)
                scrollbar.onValueChanged.AddListener(SendFloat);
            var slider = GetComponent<Slider>();
            if (slider != null)
                slider.onValueChanged.AddListener(SendFloat);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Send(new PointerClicked { GameObject = gameObject, Data = eventData });
            if (button == null)
                Send(new Clicked { GameObject = gameObject, Data = eventData });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Send(new PointerDown { GameObject = gameObject, Data = eventData });
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Send(new PointerUp { GameObject = gameObject, Data = eventData });
        }

        public void OnScroll(PointerEventData eventData)
        {
            Send(new Scrolled { GameObject = gameObject, Data = eventData });
        }

        private void SendFloat(float value)
        {
            Send(new FloatValueChanged { GameObject = gameObject, Value = value });
        }

        private void Send(MessageBase msg)
        {
            var path = string.IsNullOrEmpty(pathName) ? transform.GetFullName()
                : transform.parent != null ? transform.parent.GetFullName() + "/" + pathName : pathName;
            forwarder.Dispatch(null, msg, path);
        }
    }
}
