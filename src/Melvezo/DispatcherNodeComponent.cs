using System;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A dispatcher of one GameObject's own: it holds the Local handlers and the "./" path handlers
    /// (relative to this transform) of the owners registered on it. NodeForwarder sends to it
    /// before the global dispatcher.
    /// </summary>
    public class DispatcherNodeComponent : MonoBehaviour
    {
        [NonSerialized]
        private Dispatcher dispatcher;

        public Dispatcher Dispatcher
        {
            get
            {
                if (dispatcher == null)
                {
                    dispatcher = new Dispatcher();
                    dispatcher.Initialize();
                    dispatcher.Root = transform;
                }
                return dispatcher;
            }
        }

        /// <summary>
        /// Adds the component to root when it has none.
        /// </summary>
        public static void Register(Transform root, object owner)
        {
            var node = root.GetComponent<DispatcherNodeComponent>();
            if (node == null)
            {
                node = root.gameObject.AddComponent<DispatcherNodeComponent>();
            }
            node.Dispatcher.RegisterMethods(owner, null, true);
        }

        public static void Unregister(Transform root, object owner)
        {
            var node = root.GetComponent<DispatcherNodeComponent>();
            if (node != null)
            {
                node.Dispatcher.UnregisterMethods(owner, null, true);
            }
        }

        private void OnDestroy()
        {
            if (dispatcher != null)
            {
                dispatcher.Cleanup();
            }
        }
    }
}
