using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Sends a component's messages to every DispatcherNodeComponent from its GameObject up to the
    /// root, nearest first, then to the current dispatcher.
    /// </summary>
    public class NodeForwarder
    {
        private Component owner;

        public void Setup(Component owner)
        {
            this.owner = owner;
        }

        public bool Dispatch(object receiver, MessageBase msg, object filter)
        {
            bool handled = false;
            for (Transform tr = owner != null ? owner.transform : null; tr != null; tr = tr.parent)
            {
                var node = tr.GetComponent<DispatcherNodeComponent>();
                if (node != null)
                {
                    handled |= node.Dispatcher.Dispatch(receiver, msg, filter);
                }
            }
            return Cord.Current.GetDispatcher().Dispatch(receiver, msg, filter) | handled;
        }
    }
}
