/*
 * Keeps the registered modules in priority order and calls one hook on each per pass. Add inserts
 * by priority and calls OnRegistered. Remove and Cleanup set WaitToRemove before calling
 * OnUnregistering, so Find and later hooks already skip a module that is being unregistered.
 * Passes iterate a snapshot and count their nesting in passDepth, and only the outermost pass
 * drops the marked entries.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Keeps the registered modules sorted by priority (stable) and runs their hooks. A module
    /// removed during a pass is only marked WaitToRemove and dropped when the pass ends.
    /// </summary>
    public class ModuleManager
    {
        /// <summary>
        /// A registration record; WaitToRemove marks an unregistered entry that may still sit in
        /// Modules until the current pass ends.
        /// </summary>
        public class ModuleInfo
        {
            public IModule          Module;
            public ModulePriority   Priority;
            public bool             WaitToRemove;
        }

        public bool UseProfiler { get; private set; }
        public List<ModuleInfo> Modules { get; } = new List<ModuleInfo>();

        private List<ModuleInfo> pass = new List<ModuleInfo>();
        /// <summary>
        /// Number of Run calls on the stack; while it is above zero, Remove leaves entries in place
        /// for Run to drop.
        /// </summary>
        private int passDepth;

        public void Initialize(bool useProfiler)
        {
            UseProfiler = useProfiler;
        }

        /// <summary>
        /// With abort the remaining modules are dropped without OnUnregistering.
        /// </summary>
        public void Cleanup(bool abort)
        {
            if (!abort)
            {
                // Walks from the end, so the highest priorities are unregistered first; entries
                // already marked got OnUnregistering from Remove and are not called again.
                for (int i = Modules.Count - 1; 0 <= i; i--)
                {
                    if (!Modules[i].WaitToRemove)
                    {
                        Modules[i].WaitToRemove = true;
                        Modules[i].Module.OnUnregistering();
                    }
                }
            }
            Modules.Clear();
        }

        public void Add(IModule module, int priority)
        {
            var info = new ModuleInfo { Module = module, Priority = (ModulePriority)priority };
            int index = Modules.Count;
            // Steps back only past strictly higher priorities, so equal priorities keep
            // registration order: with [0, 10, 10, 20], adding 10 stops at index 3, after both
            // existing 10s.
            while (0 < index && priority < (int)Modules[index - 1].Priority)
            {
                index--;
            }
            Modules.Insert(index, info);
            module.OnRegistered();
        }

        public bool Remove(IModule module)
        {
            // An entry already marked for removal is not matched, so removing the same module
            // twice returns false the second time.
            int index = Modules.FindIndex(e => e.Module == module && !e.WaitToRemove);
            if (index < 0)
            {
                return false;
            }
            // OnUnregistering may unregister other modules, which moves the index.
            var entry = Modules[index];
            // Marked before the callback, so that Find skips it and a nested Remove of the same
            // module fails.
            entry.WaitToRemove = true;
            module.OnUnregistering();
            if (passDepth == 0)
            {
                Modules.Remove(entry);
            }
            return true;
        }

        public T Find<T>() where T : class, IModule
        {
            return Find(typeof(T)) as T;
        }

        public IModule Find(Type type)
        {
            foreach (var info in Modules)
            {
                if (!info.WaitToRemove && type.IsInstanceOfType(info.Module))
                {
                    return info.Module;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the full type name or the short one.
        /// </summary>
        public IModule Find(string typeName)
        {
            foreach (var info in Modules)
            {
                var type = info.Module.GetType();
                if (!info.WaitToRemove && (type.FullName == typeName || type.Name == typeName))
                {
                    return info.Module;
                }
            }
            return null;
        }

        public void Update()
        {
            Run(m => m.Update());
        }

        public void FixedUpdate()
        {
            Run(m => m.FixedUpdate());
        }

        public void LastUpdate()
        {
            Run(m => m.LastUpdate());
        }

        public void LateUpdate()
        {
            // Only modules that are a Module get this hook; the others are skipped.
            Run(m => (m as Module)?.LateUpdate());
        }

        /// <summary>
        /// Runs over a copy, so modules added during the pass start with the next one.
        /// </summary>
        private void Run(Action<IModule> hook)
        {
            // The outermost pass reuses the pass list; a pass started from inside a hook needs its
            // own list, because the outer one is still being iterated.
            var list = passDepth == 0 ? pass : new List<ModuleInfo>();
            list.Clear();
            list.AddRange(Modules);
            passDepth++;
            try
            {
                foreach (var info in list)
                {
                    // A module removed earlier in this pass is skipped, even though it is still in
                    // the snapshot.
                    if (!info.WaitToRemove)
                    {
                        hook(info.Module);
                    }
                }
            }
            finally
            {
                passDepth--;
                // Cleared so the snapshot keeps no modules after the pass; at depth zero the
                // marked entries are dropped, also when a hook throws.
                list.Clear();
                if (passDepth == 0)
                {
                    Modules.RemoveAll(e => e.WaitToRemove);
                }
            }
        }
    }
}
