/*
 * Turns a UI object's drag callbacks into BeginDragged, Dragged and EndDragged messages that carry
 * the object and the pointer data. A NodeForwarder, set up in Awake, sends them with the object's
 * full name as the filter, so handlers can listen for the drags of one object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Melvezo
{
    /// <summary>
    /// Put on a UI object: its drags are dispatched as messages whose filter is the object's path.
    /// </summary>
    public class DragAssistant : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public abstract class DragMessage : MessageBase
        {
            public GameObject GameObject;
            public PointerEventData Data;
        }

        public class BeginDragged : DragMessage
        {
        }

        public class Dragged : DragMessage
        {
        }

        public class EndDragged : DragMessage
        {
        }

        private readonly NodeForwarder forwarder = new NodeForwarder();

        /// <summary>
        /// Set up in Awake, so the forwarder is ready before any drag callback arrives.
        /// </summary>
        void Awake()
        {
            forwarder.Setup(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Send(new BeginDragged { GameObject = gameObject, Data = eventData });
        }

        public void OnDrag(PointerEventData eventData)
        {
            Send(new Dragged { GameObject = gameObject, Data = eventData });
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Send(new EndDragged { GameObject = gameObject, Data = eventData });
        }

        private void Send(MessageBase msg)
        {
            // The path is read at send time, so a renamed or moved object sends under its current
            // path.
            forwarder.Dispatch(null, msg, transform.GetFullName());
        }
    }
}
