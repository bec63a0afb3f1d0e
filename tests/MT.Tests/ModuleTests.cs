/*
 * Tests modules, module groups and entities: attribute-driven field injection, group priority,
 * exclusive groups locking lower ones, and the setup and cleanup cycle of a resettable entity.
 * Logging modules write "+Name" on registration, "-Name" on unregistering and their type name on
 * each Update into the static log, so the tests check both lifecycle and order through it. Run
 * clears the log, initializes GameSystem and MTModuleGroup, runs the test, and always cleans up in
 * finally.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class ModuleTests
    {
        static readonly List<string> log = new List<string>();

        public class Ping : MessageBase
        {
        }

        public class Shared : Module
        {
        }

        public class Late : Module
        {
        }

        public class Logging : Module
        {
            public override void Update() { log.Add(GetType().Name); }
            public override void OnRegistered() { log.Add("+" + GetType().Name); }
            public override void OnUnregistering() { log.Add("-" + GetType().Name); }
        }

        public class Storage : Logging
        {
        }

        /// <summary>
        /// Each attribute fills its field differently: Injection takes a registered module,
        /// Requirement brings in Shared although no test registers it, PostInjection waits for a
        /// later registration, SceneObject finds an existing node by path, and GameObject yields a
        /// "Made" node that exists under the root afterwards.
        /// </summary>
        public class Input : Logging
        {
            [Injection] public Storage Storage;
            [Requirement] public Shared Shared;
            [PostInjection] public Late Late;
            [SceneObject("ModuleTestsRoot/Canvas")] public UnityEngine.Transform Canvas;
            [GameObject("ModuleTestsRoot", "Made")] public UnityEngine.RectTransform Made;
        }

        public class Mode : Logging
        {
        }

        public class Other : Logging
        {
        }

        /// <summary>
        /// OnSetup stores the value and succeeds only for values of zero or more; Cleanups counts
        /// OnCleanup calls and Pings counts handled messages.
        /// </summary>
        public class Counter : ResettableEntity<int>
        {
            [Injection] public Storage Storage;
            public int Value;
            public int Pings;
            public int Cleanups;

            protected override bool OnSetup(int value)
            {
                Value = value;
                return 0 <= value;
            }

            protected override void OnCleanup() { Cleanups++; }

            public override void Update() { Value++; }

            [Handler]
            void Handler(Ping msg) { Pings++; }
        }

        static void Run(Action test)
        {
            log.Clear();
            GameSystem.Initialize();
            try
            {
                MTModuleGroup.Initialize();
                test();
            }
            finally
            {
                GameSystem.Cleanup();
            }
        }

        [Fact]
        public void GroupedModulesGetInjectionsAndRunInPriorityOrder()
        {
            var root = new UnityEngine.GameObject("ModuleTestsRoot");
            // The scene root is built before Run so SceneObject injection can find Canvas, and it
            // is destroyed after Run cleans up.
            new UnityEngine.GameObject("Canvas").transform.SetParent(root.transform, false);
            Run(() =>
            {
                var storage = new Storage();
                var input = new Input();
                MTModuleGroup.Service.Add(storage);
                // Added after storage, but Early priority moves Input ahead in the group.
                MTModuleGroup.Service.Add(input, ModulePriority.Early);

                Assert.Same(storage, input.Storage);
                Assert.Same(GameSystem.FindModule<Shared>(), input.Shared);
                Assert.NotNull(input.Shared);
                // The PostInjection field stays null until a Late module is registered below.
                Assert.Null(input.Late);
                Assert.Same(root.transform.Find("Canvas"), input.Canvas);
                Assert.Same(root.transform.Find("Made"), input.Made);
                var late = new Late();
                GameSystem.RegisterModule(late);
                Assert.Same(late, input.Late);

                log.Clear();
                GameSystem.Update();
                // The log was cleared after registration, so only Update entries remain: Input
                // first because of its priority.
                Assert.Equal(new[] { "Input", "Storage" }, log);

                // Group cleanup unregisters in the same order, also removes the Shared module that
                // Requirement brought in, and clears injected fields.
                MTModuleGroup.Service.Cleanup();
                Assert.Null(GameSystem.FindModule<Input>());
                Assert.Null(GameSystem.FindModule<Shared>());
                Assert.Null(input.Storage);
                Assert.Null(input.Canvas);
                Assert.Equal(new[] { "Input", "Storage", "-Input", "-Storage" }, log);
            });
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public void ExclusiveModeGroupRefusesASecondModeAndLowerGroupsStayLocked()
        {
            Run(() =>
            {
                var loading = new Mode();
                MTModuleGroup.Loading.Add(loading);
                // Loading is active once it holds a module, which locks the groups checked next.
                Assert.True(MTModuleGroup.Loading.IsActivated());

                MTModuleGroup.Title.Add(new Other());
                // While Loading is active, Title refuses its module, so Other is never registered
                // and logs nothing.
                Assert.False(MTModuleGroup.Title.IsActivated());
                Assert.Null(GameSystem.FindModule<Other>());
                // The lower Service group is locked as well, so registering into it returns false.
                Assert.False(GameSystem.RegisterModule(new Storage(), MTModuleGroup.Service));

                MTModuleGroup.Loading.Cleanup();
                // With Loading cleaned up, Title accepts the same kind of module, giving the log
                // "+Mode", "-Mode", "+Other".
                MTModuleGroup.Title.Add(new Other());
                Assert.True(MTModuleGroup.Title.IsActivated());
                Assert.Equal(new[] { "+Mode", "-Mode", "+Other" }, log);
            });
        }

        [Fact]
        public void EntitySetupRegistersAndCleanupUndoesIt()
        {
            Run(() =>
            {
                var storage = new Storage();
                GameSystem.RegisterModule(storage);
                var counter = new Counter();

                // Setup registers the entity with EntitySystem, injects Storage and hooks its Ping
                // handler; EntitySystem.Update then raises Value from 5 to 6.
                Assert.True(counter.Setup(5));
                Assert.Same(counter, EntitySystem.Get<Counter>());
                Assert.Same(storage, counter.Storage);
                new Ping().Dispatch();
                Assert.Equal(1, counter.Pings);
                EntitySystem.Update<Counter>();
                Assert.Equal(6, counter.Value);

                // Setting up an entity that is already set up cleans it up first (Cleanups 1) and
                // leaves one entry, not a duplicate.
                Assert.True(counter.Setup(1));
                Assert.Equal(1, counter.Cleanups);
                Assert.Equal(1, EntitySystem.Count<Counter>());

                // With -1, OnSetup fails after the reset cleanup, and the failure cleans up again,
                // so Cleanups goes from 1 to 3 and the entity is removed, uninjected and
                // uninitialized.
                Assert.False(counter.Setup(-1));
                Assert.Equal(3, counter.Cleanups);
                Assert.False(EntitySystem.IsExist<Counter>());
                Assert.Null(counter.Storage);
                Assert.True(counter.IsNotInitialized);

                Assert.True(counter.Setup(2));
                // After EntitySystem.Cleanup the handler is unhooked, so the second Ping leaves
                // Pings at 1.
                EntitySystem.Cleanup<Counter>();
                Assert.False(EntitySystem.IsExist<Counter>());
                new Ping().Dispatch();
                Assert.Equal(1, counter.Pings);
            });
        }
    }
}
