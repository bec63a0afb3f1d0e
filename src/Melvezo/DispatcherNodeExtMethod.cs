/*
 * Extension methods let any component register or unregister an owner's local handlers on the
 * DispatcherNodeComponent of its own GameObject.
 */
using UnityEngine;

namespace Melvezo
{
    public static class DispatcherNodeExtMethod
    {
        /// <summary>
        /// Registers owner's local handlers on this object's DispatcherNodeComponent.
        /// </summary>
        public static void Register(this Component self, object owner)
        {
            DispatcherNodeComponent.Register(self.transform, owner);
        }

        public static void Unregister(this Component self, object owner)
        {
            // Unlike Register, this never adds the component, so with no node on the GameObject
            // nothing happens.
            DispatcherNodeComponent.Unregister(self.transform, owner);
        }
    }
}
