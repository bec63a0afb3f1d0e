/*
 * A Pool whose Spawn, Despawn and Clear overrides all run under one shared lock, so only one of
 * them runs at a time across threads. Other Pool members are not locked here.
 */
using System;

namespace Melvezo
{
    /// <summary>
    /// Pool that may be used from several threads at once.
    /// </summary>
    public class SyncPool : Pool
    {
        private readonly object sync = new object();

        public override T Spawn<T>()
        {
            lock (sync)
                return base.Spawn<T>();
        }

        public override object Spawn(Type type)
        {
            lock (sync)
                return base.Spawn(type);
        }

        public override void Despawn(object obj)
        {
            lock (sync)
                base.Despawn(obj);
        }

        public override void Clear()
        {
            lock (sync)
                base.Clear();
        }
    }
}
