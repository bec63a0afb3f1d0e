using System;

namespace Melvezo
{
    /// <summary>
    /// Runs the handler on GameSystem's DispatcherThreadPool (ChoreScheme.Thread). The handler
    /// must hand its results back through a queue itself.
    /// </summary>
    public class ThreadedHandler<T> : HandlerBase where T : class
    {
        private Action<T> action;

        public override bool Setup(Delegate dg, HandlerDesc desc)
        {
            action = dg as Action<T>;
            return action != null && base.Setup(dg, desc);
        }

        public override void Cleanup()
        {
            action = null;
            base.Cleanup();
        }

        public override bool Invoke(MessageCore msg)
        {
            var a = action;
            var m = msg as T;
            GameSystem.DispatcherThreadPool.Run(() => a(m));
            return true;
        }
    }
}
