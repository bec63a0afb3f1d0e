using System;

namespace Melvezo
{
    public static class ActionExtMethod
    {
        /// <summary>
        /// Invokes the action when there is one.
        /// </summary>
        public static void Fire(this Action action)
        {
            if (action != null)
                action();
        }
    }
}
