/*
 * Tests the game's data model: shipped CSV tables and reward databases, CSV column lookup and type
 * checks, color preset JSON, and two saved storages. WriteResource puts test files under the
 * Resources folder beside the test binaries, and loads name them without the extension, as in
 * "CSV/ModelTests/Moved" for Moved.csv. The storage tests run inside Run, which brings GameSystem
 * up and always tears it down. They delete their save files before registering and after
 * finishing, so earlier runs cannot leak values in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using MT.Common;
using MT.Model;
using Xunit;

namespace MT.Tests
{
    [Collection("Global")]
    public class ModelTests
    {
        /// <summary>
        /// The storage modules need a live GameSystem; finally guarantees Cleanup even when an
        /// assertion throws, so the next test in the collection starts fresh.
        /// </summary>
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
        /// Creates any missing directories and overwrites a file left by an earlier run.
        /// </summary>
        static void WriteResource(string path, string text)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [Fact]
        public void ShippedTablesLoadAndFeedTheRewardDatabases()
        {
            // Loads the shipped tables; the lines below spot-check them: stage 2's file, no stage
            // 301, an unknown text key echoed back as itself, and free coins in the first daily
            // reward.
            Assert.True(GameDB.Initialize());
            Assert.Equal("Main_002", GameDB.FindStage(2).File);
            Assert.Null(GameDB.FindStage(301));
            Assert.Equal("jamie", GameDB.CharacterTable["jamie"].Spine);
            Assert.Equal("no_such_text", I18N.GetText("no_such_text"));
            Assert.Equal(ServerItemType.FreeCoin, GameDB.GetFirstDailyRewardItems(1)[ServerItemType.FreeCoin].Type);

            ClearRewardDB.Load();
            // Data is indexed from zero, so [0][1] is the second reward of the first group, whose
            // id is "cr_1_2".
            var reward = ClearRewardDB.Data[0][1];
            Assert.Equal("cr_1_2", reward.Id);
            var items = ClearRewardDB.ConvertToServerItems(reward);
            // Conversion keeps the reward's item order: coins, 200 of them, then scissors.
            Assert.Equal(new[] { ServerItemType.Coin, ServerItemType.Scissors }, items.ConvertAll(x => x.Type));
            Assert.Equal(200, items[0].Count);

            EventRewardDB.Load();
            Assert.Equal(ServerItemType.EventTicket, EventRewardDB.Get("ticketMachine", "ticketMachine", 1).ServerItems[0].Type);
            Assert.Equal("tailorClassEvent_1", EventRewardDB.Get("tailor_2024", "tailorClassEvent", 1).Id);
            // An unknown step yields an entry whose Id is null, not a null entry.
            Assert.Null(EventRewardDB.Get("tailor_2024", "tailorClassEvent", 99).Id);
        }

        [Fact]
        public void TableColumnsAreFoundByNameAndAWrongTypeRefusesTheTable()
        {
            // Moved.csv reorders the columns, adds an unused Extra column and quotes a title that
            // holds a comma; the TYPE row gives each column's type.
            WriteResource("CSV/ModelTests/Moved.csv", "ID,Title,ChapterNum,StartRegionId,EndingPrefab,Extra\nTYPE,string,int,string,string,int\nC1,\"Home, sweet\",1,JamieHouse,,7\n");
            // Declares ChapterNum as string, which the table's int column refuses.
            WriteResource("CSV/ModelTests/BadType.csv", "ID,ChapterNum,Title,EndingPrefab,StartRegionId\nTYPE,string,string,string,string\nC1,1,T,,JamieHouse\n");

            var table = new ChapterTable();
            Assert.True(table.LoadCSV("CSV/ModelTests/Moved"));
            Assert.Equal(1, table["C1"].ChapterNum);
            Assert.Equal("Home, sweet", table["C1"].Title);
            Assert.Equal("JamieHouse", table["C1"].StartRegionId);

            // The type mismatch fails the load and empties the table, even though the previous
            // load had filled it.
            Assert.False(table.LoadCSV("CSV/ModelTests/BadType"));
            Assert.Equal(0, table.Count);
            Assert.False(table.LoadCSV("CSV/ModelTests/Missing"));
        }

        [Fact]
        public void ColorPresetsLoadFromTheirProjectPathAndTakeTheCurrentShape()
        {
            // Each entry has two colors; the hair entry's first color has alpha 0.5.
            WriteResource("ColorPreset/HairPreset.json", "[{\"Name\": \"Red\", \"Colors\": [{\"r\": 1, \"g\": 0, \"b\": 0, \"a\": 0.5}, {\"r\": 0, \"g\": 0, \"b\": 1, \"a\": 1}]}]");
            WriteResource("ColorPreset/BodyPreset.json", "[{\"Name\": \"Tan\", \"Colors\": [{\"r\": 1, \"g\": 1, \"b\": 0, \"a\": 1}, {\"r\": 0, \"g\": 0, \"b\": 0, \"a\": 1}]}]");
            ColorPresetDB.Load();

            var hair = ColorPresetDB.HairPreset.Items[0];
            Assert.Equal("Red", hair.Name);
            // The loaded color comes back with alpha 1, not the 0.5 in the file.
            Assert.Equal(new UnityEngine.Color(1f, 0f, 0f, 1f), hair.Get(0));
            // The body entry is cut down to one color.
            Assert.Equal(1, ColorPresetDB.BodyPreset.Items[0].Length);
            Assert.Equal(new UnityEngine.Color(1f, 1f, 0f, 1f), ColorPresetDB.BodyPreset.Items[0].Get(0));
            // No pupil file is written, so that preset loads with no items.
            Assert.Equal(0, ColorPresetDB.PupilPreset.Items.Count);
        }

        [Fact]
        public void StashValuesSurviveASaveAndRemoveAllForgetsOnlyItsKeys()
        {
            Run(() =>
            {
                var module = new StorageModule<StashStorage>();
                // Removes any save from earlier runs before the module loads it.
                module.Delete();
                GameSystem.RegisterModule(module);

                var when = new DateTime(2021, 5, 1, 9, 30, 0, DateTimeKind.Utc);
                var set = new StashStorageSet();
                // Keys set through the StashStorageSet belong to it; the two set directly on
                // StashStorage do not.
                set.SetInt("EventCount", 3);
                set.SetDateTime("EventEnd", when);
                StashStorage.SetString("SHOWN_SPECIAL_OFFERS", "a,b");
                StashStorage.SetTimeSpan("CoolTime", TimeSpan.FromMinutes(5));
                StorageModule.SaveNow<StashStorage>();

                // MakeDefault resets only the in-memory values, so the reload below proves the
                // save held them.
                module.MakeDefault();
                Assert.Equal(0, StashStorage.GetInt("EventCount", 0));
                Assert.True(module.Storage.Load());
                Assert.Equal(3, StashStorage.GetInt("EventCount", 0));
                Assert.Equal(when, StashStorage.GetDateTime("EventEnd", DateTime.MinValue));
                Assert.Equal(TimeSpan.FromMinutes(5), StashStorage.GetTimeSpan("CoolTime", TimeSpan.Zero));

                // RemoveAll forgets only the set's own int and date keys; the directly set string
                // survives.
                set.RemoveAll();
                Assert.False(StashStorage.IntKeys.ContainsKey("EventCount"));
                Assert.Equal(DateTime.MinValue, StashStorage.GetDateTime("EventEnd", DateTime.MinValue));
                Assert.Equal("a,b", StashStorage.GetString("SHOWN_SPECIAL_OFFERS", string.Empty));
                // RemoveTime reports whether the key existed, so a second removal returns false.
                Assert.True(StashStorage.RemoveTime("CoolTime"));
                Assert.False(StashStorage.RemoveTime("CoolTime"));

                GameSystem.UnregisterModule(module);
                module.Delete();
            });
        }

        [Fact]
        public void StoryProgressSurvivesASaveAndRegionsUnlockByTableId()
        {
            // Region ids are checked against the loaded tables, so GameDB is initialized before
            // the storage module.
            Assert.True(GameDB.Initialize());
            Run(() =>
            {
                var module = new StorageModule<StoryStorage>();
                module.Delete();
                GameSystem.RegisterModule(module);
                // A fresh storage starts at area 1 with the region still locked.
                Assert.Equal(1, StoryStorage.CurrentAreaNumber);
                Assert.False(StoryStorage.CheckRegionUnlocked("RunwayHall"));

                StoryStorage.CurrentDayNumber = 2;
                StoryStorage.CompletedDayQuests.Add("q_1_1_1");
                StoryStorage.UnlockedEpisodes.Add("RunwayHall");
                StoryStorage.QuestGroups.Add(0, 1, "default");
                StoryStorage.CharacterUnlockInfos.Add("JamieHouse", new List<string> { "jerome" });
                StoryStorage.PropChangeHistory.Add("JamieHouse", new List<PropChangeData> { new PropChangeData { PropName = "Box", IsActive = true } });
                StoryStorage.StoryClearInfo.Add("Chapter1", new StoryClearData { StoryId = "Chapter1" });
                StorageModule.SaveNow<StoryStorage>();

                module.MakeDefault();
                Assert.True(module.Storage.Load());
                Assert.Equal(2, StoryStorage.CurrentDayNumber);
                Assert.Equal(new[] { "q_1_1_1" }, StoryStorage.CompletedDayQuests);
                Assert.Equal("default", StoryStorage.QuestGroups.GetOrDefault(0, 1));
                Assert.True(StoryStorage.CheckCharacterUnlocked("jerome"));
                Assert.True(StoryStorage.HasPropChangeHistory("JamieHouse"));
                Assert.Equal("Box", StoryStorage.GetPropChangeHistory("JamieHouse")[0].PropName);
                Assert.Equal("Chapter1", StoryStorage.StoryClearInfo["Chapter1"].StoryId);

                // After the reload, the episode id added earlier unlocks the region of the same
                // id.
                Assert.True(StoryStorage.CheckRegionUnlocked("RunwayHall"));
                Assert.False(StoryStorage.IsLegacyId("JamieHouse_2F"));
                // "OldStory" counts as legacy and has no corrected region, while the two-floor
                // house id is not legacy.
                Assert.True(StoryStorage.IsLegacyId("OldStory"));
                Assert.Null(StoryStorage.GetCorrectedRegionId("OldStory"));

                GameSystem.UnregisterModule(module);
                module.Delete();
            });
        }
    }
}
