/*
 * Handler that forwards a message to an Action<T>, passing the message cast with as.
 */
using System;

namespace Melvezo
{
    public class RegularHandler<T> : HandlerBase where T : class
    {
        private Action<T> action;

        public override bool Setup(Delegate dg, HandlerDesc desc)
        {
            action = dg as Action<T>;
            // A delegate of any other type fails setup without reaching the base.
            return action != null && base.Setup(dg, desc);
        }

        public override void Cleanup()
        {
            action = null;
            base.Cleanup();
        }

        public override bool Invoke(MessageCore msg)
        {
            // A message that is not a T reaches the action as null; the call always reports true.
            action(msg as T);
            return true;
        }
    }
}
