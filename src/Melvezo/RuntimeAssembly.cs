/*
 * Builds, loads and watches a script assembly, and keeps a catalog of its IModule and EntityBase
 * implementations matched to the loaded Dll. Initialize runs catalog setup, builder setup, build
 * and load in that order. Reload rebuilds in memory. When a new assembly comes back, it reparses
 * the catalog, swaps the registered modules for their new versions and dispatches Reloaded with
 * the paths gathered by the SourceChanged handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// Holds the runtime-built script assembly and its type catalog. Dll changes only when a load
    /// returns a different assembly or when Cleanup resets it.
    /// </summary>
    public class RuntimeAssembly
    {
        public class SourceChanged : MessageBase
        {
            public string Path;
        }
        
        public class Reloaded : MessageBase
        {
            public List<string> ChangedSources;
        }
        
        public bool IsInitialized {get; private set;}
        public Assembly Dll {get; private set;}
        public DateTime MinInputModTime;
        public DllBuilderSetting Setting = new DllBuilderSetting();
        public AssemblyCatalog Catalog = new AssemblyCatalog();

        private List<string> changedSources = new List<string>();

        /// <summary>
        /// Returns true at once if already initialized. A failed build returns false with
        /// IsInitialized still false, so the call can be repeated.
        /// </summary>
        public bool Initialize(DllBuilderSetting setting)
        {
            if( IsInitialized )
                return true;

            // Base types must be added to the catalog before Parse reads the loaded assembly.
            PrepareCatalog();
            PrepareBuilder(setting);
            if (!Build(false))
                return false;

            Assembly asm = Load();

            // The catalog is parsed only when the loaded assembly differs, so getting the same
            // assembly again keeps the current catalog.
            if( Dll != asm )
            {
                Dll = asm;
                Catalog.Parse(asm);
            }
                
            InitializeSourceWatch();
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// Stops watching, empties the catalog and drops Dll, which allows Initialize to run in
        /// full again.
        /// </summary>
        public void Cleanup()
        {
            if (!IsInitialized)
                return;

            CleanupSourceWatch();
            Catalog.Clear();
            Dll = null;
            IsInitialized = false;
        }

        /// <summary>
        /// Returns false if not initialized or if the in-memory build fails. Returns true with no
        /// other effect if the same assembly comes back; changedSources is then kept, so paths pile
        /// up until a new assembly is actually loaded.
        /// </summary>
        public bool Reload()
        {
            if (!IsInitialized)
                return false;

            if (!Build(true))
                return false;

            Assembly asm = Load();
            if (Dll == asm)
                return true;

            Assembly prevDll = Dll;
            Dll = asm;
            // The catalog must be reparsed before ReplaceModules, which looks up the new module
            // types in it.
            Catalog.Parse(asm);
            ReplaceModules(prevDll);
            // Reloaded carries this same list object, which is cleared right after Dispatch, so a
            // receiver that keeps the reference must copy it.
            new Reloaded{ChangedSources = changedSources}.Dispatch();
            changedSources.Clear();
            return true;
        }

        [Handler(scheme: ChoreScheme.SingleReboot)] 
        private IEnumerator Handler(SourceChanged msg)
        {
            // The path is recorded before the wait, so it lands in changedSources whether or not
            // this run reaches Reload.
            changedSources.Add(msg.Path);
            yield return WaitFor.Seconds(0.3f); // source 바꾼 직후에는 디스크 및 VS에 쓰기 작업이 남아 있을 수도 있어 잠시 기다림
            Reload();
        }

        private void PrepareCatalog()
        {
            // Registers the base types whose implementations the catalog collects; ReplaceModules
            // reads the IModule map built from this.
            Catalog.Add<IModule>();
            Catalog.Add<EntityBase>();

            // dynamic assembly에서는 빌드된 dev dll을 forwarding한다.
            if (!UnityEngine.Application.isEditor)
                Catalog.Forward = GameSystem.AssemblyCatalog;
        }

        /// <summary>
        /// Iterates a clone of the module list, so the unregister and register calls inside the
        /// loop do not affect the iteration. A module is replaced only when the new catalog has a
        /// type with the same full name. The new instance is created by that name and registered
        /// with the old unit's priority after the old module is unregistered. Each failure is
        /// logged, and the loop goes on to the next module.
        /// </summary>
        private void ReplaceModules(Assembly prevDll)
        {
            // runtime script에서 module을 교체.
            var moduleTypeMap = Catalog.ImplementedTypes[typeof(IModule)];

            var modules = GameSystem.ModuleManager.Modules.Clone();
            foreach (var unit in modules)
            {
                // 대체가능한 모듈만 교체한다.
                Type modelType = unit.Module.GetType();
                Type newModelType = moduleTypeMap.GetOrDefault(modelType.FullName);
                if (newModelType == null) // implementation이 이미 사라진 구버전 모듈
                    continue;

                try
                {
                    IModule model = Catalog.Create<IModule>(modelType.FullName);
                    IModule prevModel = unit.Module;
                    GameSystem.UnregisterModule(prevModel);
                    GameSystem.RegisterModule(model, priority: unit.Priority);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("Failed to replace module: " + modelType.FullName);
                    UnityEngine.Debug.LogException(ex);
                }
            }

            // 대체되지 않은 모듈 중에도 인젝션이 필요한 모듈이 있다.
            for (int i = 0; i < modules.Count; i++)
            {
                var unit = modules[i];
                GameSystem.TypeCatalog.Inject(unit.Module);
            }
        }

        private void PrepareBuilder(DllBuilderSetting setting)
        {
            Setting = setting;
        }

        private bool Build(bool inMemory)
        {
            return false;
        }

        private Assembly Load()
        {
            return null;
        }

        private Assembly LoadAssemblyByBinary(string path)
        {
            // Loading from a byte array means the loaded assembly holds no lock on the file at
            // path.
            byte[] bin = File.ReadAllBytes(path);
            return Assembly.Load(bin);
        }

        private void InitializeSourceWatch()
        {
        }

        private void CleanupSourceWatch()
        {
        }
    }
}
