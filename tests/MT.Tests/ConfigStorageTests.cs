/*
 * Tests the framework's config layers and dev variables, routing of Unity console lines, JSON save
 * storage, the store of sync requests, key-bound dev commands, the prefab pool and the bundle
 * module. Most tests wrap their body in Run, which initializes GameSystem before and cleans it up
 * after, and drive it with Frames, which calls Update and LastUpdate directly with no Unity frame;
 * the pool test instead works on PrefabPool's own state. Files a test writes go to the save folder
 * or to the Resources folder beside the test binary and are deleted afterwards. Static values a
 * test changes are set back at its end, because the Global collection shares them across tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using MT.Model;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class ConfigStorageTests
    {
        public class Save : LocalJsonStorage
        {
            /// <summary>
            /// Static so a test can bump it: SaveFormatVersion reads it, and a changed value makes
            /// Deserialize see a file written under another version.
            /// </summary>
            public static int Version = 1;
            public static int Hearts;
            public static DateTime LastPlay;
            public static List<string> Tutorial = new List<string>();

            /// <summary>
            /// A bare file name; the sync test joins such a path with
            /// Application.persistentDataPath, and the broken-file step writes there.
            /// </summary>
            public override string SavePath => "ConfigStorageTests.json";
            public override int SaveFormatVersion => Version;

            public override void MakeDefault()
            {
                base.MakeDefault();
                Hearts = 5;
                LastPlay = default(DateTime);
                Tutorial.Clear();
            }

            protected override void Serialize(JsonWriter w)
            {
                w.StartObject();
                w.Property("Hearts", Hearts);
                // Dropped and Unread are written only to exercise the reader: Deserialize skips
                // Dropped with DropProperty and never reads Unread, and the first Load still
                // returns true.
                w.Property("Dropped", "old");
                // The DateTime is stored as its ToBinary long and read back with
                // TryPropertyFromLong; the storage test checks that the value round-trips.
                w.Property("LastPlay", LastPlay.ToBinary());
                w.Property("Tutorial", Tutorial);
                w.Property("Unread", 1);
                w.End();
            }

            protected override void Deserialize(JsonReader r)
            {
                // On a version mismatch everything falls back to defaults without reading the
                // body, yet Load still returns true, as the test after the Version bump checks.
                if (LoadedFormatVersion != SaveFormatVersion)
                {
                    MakeDefault();
                    return;
                }
                r.StartObject();
                // The fallbacks apply when a key is absent: Missing is never written, so missing
                // is read as 0.
                r.TryProperty("Hearts", out Hearts, 5);
                r.DropProperty("Dropped");
                r.TryProperty("Missing", out int missing, 0);
                r.TryPropertyFromLong("LastPlay", out LastPlay, default(DateTime));
                // Properties are read in the order Serialize wrote them, with the skipped Dropped
                // in between and the extra Missing lookup.
                r.Property("Tutorial", Tutorial);
                r.EndObject();
            }
        }

        public class Commands : Module
        {
            public int Runs;
            public int Steps;

            /// <summary>
            /// A null name makes the command take the method's name: the test finds it as
            /// Test/Toggle.
            /// </summary>
            [DevCommand("Test", null), KeyBind(KeyCode.F8)]
            void Toggle() { Runs++; }

            [DevCommand("Test", "Walk"), KeyBind(KeyCode.F9)]
            IEnumerator Walk()
            {
                Steps++;
                yield return null;
                Steps++;
            }
        }

        public class Listener
        {
            public int Initialized;

            [Handler]
            void Handler(BundleModule.Initialized msg) { Initialized++; }
        }

        /// <summary>
        /// The tests write their test assets here, and Resources.Load, PrefabPool and BundleModule
        /// find them under this folder.
        /// </summary>
        static string ResourcePath(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);

        static void Run(Action test)
        {
            GameSystem.Initialize();
            try
            {
                test();
            }
            finally
            {
                GameSystem.Cleanup();
            }
        }

        /// <summary>
        /// Runs only GameSystem's update phases, with no PlayerLoop or Driver, so time-based waits
        /// do not advance here.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameSystem.Update();
                GameSystem.LastUpdate();
            }
        }

        [Fact]
        public void LaterConfigLayersWinAndDevVariablesTakeTheirKeys()
        {
            Run(() =>
            {
                var vars = GameSystem.Config;
                // Layers are loaded in this order: directives, build info, the common asset, then
                // a variant asset.
                DirectiveToConfig.Apply();
                vars.LoadBuildInfoVariables();
                vars.Load(Resources.Load<ConfigVariableAsset>("Config/CommonConfig"));
                vars.Load(Resources.Load<ConfigVariableAsset>("Config/VariantConfig_NoSuchVariant"));

                Assert.Equal("Dev", vars["Variant"]);
                Assert.True(GameSystem.IsConfigOn("DLCDownload"));
                Assert.Null(vars.Get("NoSuchKey"));
                // The second argument is the default used for a key that is absent; Get of that
                // key gives null.
                Assert.True(GameSystem.IsConfigOn("NoSuchKey", true));

                vars.Add("UIOptions.ShowFps", "True");
                vars.Add("TransitionOptions.FocusOuterRate", "2");
                // The dev variable groups must be registered before ApplyToDevVariable, so the
                // UIOptions and TransitionOptions keys map onto their static fields.
                GameSystem.Watcher.RegisterDevVariableGroups();
                vars.ApplyToDevVariable();
                try
                {
                    Assert.NotNull(DebugOptions.Int01);
                    Assert.True(UIOptions.ShowFps);
                    Assert.Equal("True", EditorLocalPrefsAccess.GetString("DevVariable.UIOptions.ShowFps"));
                    // The field ends at 1.5 rather than the 2 it was given, so ApplyToDevVariable
                    // does not copy the raw value for this field.
                    Assert.Equal(1.5f, TransitionOptions.FocusOuterRate);
                    Assert.False(Watcher.EditVariable("UIOptions.NoSuchField", true));

                    UIOptions.ShowFps = false;
                    // Watcher.Update sees the changed static and writes its new value back to the
                    // "DevVariable."-prefixed local pref.
                    GameSystem.Watcher.Update();
                    Assert.Equal("False", EditorLocalPrefsAccess.GetString("DevVariable.UIOptions.ShowFps"));
                }
                finally
                {
                    // These statics and the pref outlive the test, so they are set back whether or
                    // not the assertions pass.
                    UIOptions.ShowFps = false;
                    TransitionOptions.FocusOuterRate = 1.05f;
                    EditorLocalPrefsAccess.DeleteKey("DevVariable.UIOptions.ShowFps");
                }
            });
            // Run's Cleanup has cleared the config, so the value loaded inside is gone.
            Assert.Null(GameSystem.Config["Variant"]);
        }

        [Fact]
        public void UnityConsoleLinesReachTheOutputsAtTheirLevel()
        {
            Run(() =>
            {
                StorageLogOutput.Register();
                var storage = GameSystem.Logger.FindOutput<StorageLogOutput>();
                // With the level at Warning, Debug.Log's info line must not reach this output,
                // while the warning arrives tagged as coming from Unity.
                storage.OutputLevel = Melvezo.LogLevel.Warning;
                Debug.Log("ConfigStorageTests info");
                Debug.LogWarning("ConfigStorageTests warning");

                var last = storage.Entries.GetLine(storage.Entries.Count - 1);
                Assert.Equal("ConfigStorageTests warning", last.Message);
                Assert.Equal(Melvezo.LogLevel.Warning, last.Level);
                Assert.Equal(LogSource.Unity, last.Source);
                for (int i = 0; i < storage.Entries.Count; i++)
                {
                    Assert.NotEqual("ConfigStorageTests info", storage.Entries.GetLine(i).Message);
                }
            });
            Assert.Null(GameSystem.Logger.FindOutput<StorageLogOutput>());
        }

        [Fact]
        public void StorageSavesAndLoadsBackAndFallsBackToDefaults()
        {
            Run(() =>
            {
                var module = new StorageModule<Save>();
                // Deletes any file left by an earlier run, so registering starts from
                // MakeDefault's values (5 hearts).
                module.Delete();
                GameSystem.RegisterModule(module);
                Assert.Equal(5, Save.Hearts);

                var lastPlay = new DateTime(2020, 7, 2, 10, 0, 0, DateTimeKind.Utc);
                Save.Hearts = 3;
                Save.LastPlay = lastPlay;
                Save.Tutorial.Add("Intro");
                StorageModule.SaveNow<Save>();

                // MakeDefault resets the statics in memory, so the values checked after Load can
                // only come from the file.
                module.MakeDefault();
                Assert.True(module.Storage.Load());
                Assert.Equal(3, Save.Hearts);
                Assert.Equal(lastPlay, Save.LastPlay);
                Assert.Equal(new[] { "Intro" }, Save.Tutorial);

                Save.Version = 2;
                Assert.True(module.Storage.Load());
                Assert.Equal(5, Save.Hearts);
                Save.Version = 1;

                // A JSON cut off in the middle makes Load return false.
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "ConfigStorageTests.json"), "{\"FormatVersion\": 1, \"Time");
                Assert.False(module.Storage.Load());

                GameSystem.UnregisterModule(module);
                module.Delete();
            });
        }

        [Fact]
        public void SyncStorageKeepsTheKnownReportsBesideUnknownOnes()
        {
            Run(() =>
            {
                var storage = new SyncStorage();
                SyncStorage.Requests.Clear();
                SyncStorage.Requests.Add(new Protocol.StarUsedReq { UsedStarCount = 3 });
                storage.Save();
                // Two reports of a type this build no longer has, ahead of the known one.
                var path = Path.Combine(Application.persistentDataPath, storage.SavePath);
                // An entry of a request type the code does not know, followed by a comma so that
                // it can be inserted ahead of the saved entry.
                const string gone = "{\"Type\": \"GoneReq\", \"PostReportId\": 1, \"TimestampUtc\": 0}, ";
                var text = File.ReadAllText(path);
                // Finds the '[' that opens the Requests array and steps one past it, so both
                // copies go right before the known request.
                int start = text.IndexOf('[', text.IndexOf("\"Requests\"")) + 1;
                File.WriteAllText(path, text.Insert(start, gone + gone));

                SyncStorage.Requests.Clear();
                Assert.True(storage.Load());
                // After loading, only the known StarUsedReq is left in Requests, with its count
                // intact; the unknown entries are not in the list.
                Assert.Equal(3, Assert.IsType<Protocol.StarUsedReq>(Assert.Single(SyncStorage.Requests)).UsedStarCount);
                storage.Save();
                storage.Delete();
                SyncStorage.Requests.Clear();
            });
        }

        [Fact]
        public void KeyBoundDevCommandsRunOnlyWhenEnabled()
        {
            Run(() =>
            {
                var commands = new Commands();
                GameSystem.RegisterModule(commands);
                var manager = GameSystem.CommandManager;
                Assert.Contains(manager.Commands, c => c.Category == "Test" && c.Name == "Toggle");

                manager.IsEnabled = true;
                manager.UseKeyBind = false;
                // With key binds off, F8 runs nothing even though the manager is enabled.
                new InputModule.KeyDowned { Key = KeyCode.F8 }.Dispatch(KeyCode.F8);
                Assert.Equal(0, commands.Runs);

                manager.UseKeyBind = true;
                new InputModule.KeyDowned { Key = KeyCode.F8 }.Dispatch(KeyCode.F8);
                new InputModule.KeyDowned { Key = KeyCode.F9 }.Dispatch(KeyCode.F9);
                // Toggle runs once. Walk's two steps need frames, which Frames supplies.
                Frames(3);
                Assert.Equal(1, commands.Runs);
                Assert.Equal(2, commands.Steps);

                // Once the manager is disabled, and again after the module is unregistered, F8 no
                // longer reaches Toggle, so Runs stays 1.
                manager.IsEnabled = false;
                new InputModule.KeyDowned { Key = KeyCode.F8 }.Dispatch(KeyCode.F8);
                manager.IsEnabled = true;
                GameSystem.UnregisterModule(commands);
                new InputModule.KeyDowned { Key = KeyCode.F8 }.Dispatch(KeyCode.F8);
                Assert.Equal(1, commands.Runs);
                // Both manager flags are set off again before Cleanup.
                manager.IsEnabled = false;
                manager.UseKeyBind = false;
            });
        }

        [Fact]
        public void PoolReusesDespawnedPrefabsUntilUnloaded()
        {
            var file = ResourcePath("ConfigStorageTests/Box.prefab");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A minimal prefab in the stub's JSON form, holding a single RectTransform.
            File.WriteAllText(file, "{\"name\": \"Box\", \"components\": [{\"type\": \"RectTransform\"}]}");
            try
            {
                var parent = new GameObject("Parent").transform;
                var box = PrefabPool.Spawn("ConfigStorageTests/Box", parent, "First");
                var first = box;
                Assert.Equal("First", box.name);
                Assert.Same(parent, box.transform.parent);

                // Cleanup through the ref despawns the object, deactivating it; the next Spawn
                // returns that same instance, active again and under its default clone name.
                Smart.Cleanup(ref box);
                Assert.False(first.activeSelf);
                box = PrefabPool.Spawn("ConfigStorageTests/Box", parent);
                Assert.Same(first, box);
                Assert.Equal("Box(Clone)", box.name);
                Assert.True(box.activeSelf);

                // A marked path survives UnloadAllExceptMarked, so the despawned instance is
                // reused. After PrefabPool.Cleanup the unload drops it, and the next Spawn builds
                // a new object.
                PrefabPool.Mark("ConfigStorageTests/Box");
                PrefabPool.Despawn(box);
                PrefabPool.UnloadAllExceptMarked();
                Assert.Same(first, PrefabPool.Spawn("ConfigStorageTests/Box", parent));

                PrefabPool.Cleanup();
                PrefabPool.Despawn(first);
                PrefabPool.UnloadAllExceptMarked();
                Assert.NotSame(first, PrefabPool.Spawn("ConfigStorageTests/Box", parent));
                // A path with no prefab gives null rather than an object.
                Assert.Null(PrefabPool.Spawn("ConfigStorageTests/NoSuchPrefab", parent));
            }
            finally
            {
                PrefabPool.Cleanup();
                File.Delete(file);
            }
        }

        [Fact]
        public void BundleModuleInitializesFromResourcesAndAnswersRequests()
        {
            // A bundle is a folder under Resources/Bundles; its name is configtests and it holds
            // one asset, Jingle.txt.
            var file = ResourcePath("Bundles/configtests/Jingle.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "la");
            try
            {
                Run(() =>
                {
                    var listener = new Listener();
                    GameSystem.RegisterObject(listener);
                    var bundle = BundleModule.Create();
                    GameSystem.RegisterModule(bundle);
                    // Registering the module does not initialize it; Initialize does, and it sends
                    // Initialized, which the listener counts once.
                    Assert.False(bundle.IsInitialized);

                    bundle.Initialize();
                    Assert.True(bundle.IsInitialized);
                    Assert.Equal(1, listener.Initialized);
                    Assert.Equal(new[] { "Jingle.txt" }, bundle.ListAssetNames("configtests"));
                    Assert.Equal("la", bundle.LoadAsset<TextAsset>("configtests", "Jingle.txt").text);

                    var known = new BundleModule.SettleBundleRequest { BundleName = "configtests" };
                    var unknown = new BundleModule.SettleBundleRequest { BundleName = "nosuchbundle" };
                    var replies = new List<string>();
                    // Replies arrive during the frames below and in the order the requests were
                    // made; a bundle name that does not exist is answered with Success false.
                    GameSystem.Request(known, r => replies.Add(r.BundleName + ":" + r.Success));
                    GameSystem.Request(unknown, r => replies.Add(r.BundleName + ":" + r.Success));
                    Frames(3);
                    Assert.Equal(new[] { "configtests:True", "nosuchbundle:False" }, replies);

                    GameSystem.UnregisterModule(bundle);
                    // Unregistering leaves the module no longer initialized.
                    Assert.False(bundle.IsInitialized);
                });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
