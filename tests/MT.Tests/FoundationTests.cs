/*
 * Checks the Melvezo helper types the game code builds on. These include integer and float grid
 * points and rectangles, object pools, group ordering, keyed dictionaries, key=value lines,
 * version strings, deep cloning, and transform lookups. FoundationTests needs no game system.
 * FoundationSceneTests creates GameObjects and joins the "Global" collection so it is not run in
 * parallel with the other classes there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// The values are not consecutive, so the EnumDictionary test also covers gaps between
        /// keys.
        /// </summary>
        public enum Kind { Coin = 1, Heart = 4, Star = 9 }

        public class Row
        {
            public string Name;
            public int Count;
            public Kind Kind;
        }

        /// <summary>
        /// Holds a list and a dictionary, so clone and copy tests can show whether nested
        /// collections end up shared.
        /// </summary>
        public class Item
        {
            public string Id;
            public List<int> Values = new List<int>();
            public Dictionary<string, int> Map = new Dictionary<string, int>();
        }

        [Fact]
        public void BoardAreaHasInclusiveFieldsAndExclusiveRightAndBottom()
        {
            // Grid.SetActiveArea: origin (22, 9), 11 x 9 cells, walked with x < Right.
            var area = RectI.FromPosSize(new PointI(22, 9), new PointI(11, 9));
            // The properties Right and Bottom are exclusive, while the fields right and bottom are
            // inclusive. Both loops therefore visit the same 11 x 9 = 99 cells, and right is 22 +
            // 11 - 1 = 32.
            var byProperties = new List<PointI>();
            for (int x = area.Left; x < area.Right; ++x)
                for (int y = area.Top; y < area.Bottom; ++y)
                    byProperties.Add(new PointI(x, y));
            // MatchTester.MatchTest(RectI): walked with x <= right.
            var byFields = new List<PointI>();
            for (int x = area.left; x <= area.right; x++)
                for (int y = area.top; y <= area.bottom; y++)
                    byFields.Add(new PointI(x, y));

            Assert.Equal(99, byProperties.Count);
            Assert.Equal(byProperties, byFields);
            Assert.Equal(32, area.right);
            // Containment follows the inclusive corners: (32,17) is inside. Going one past on x
            // (33) or y (18), or one before on x (21), is outside.
            Assert.True(area.IsContained(new PointI(22, 9)) && area.IsContained(new PointI(32, 17)));
            Assert.False(area.IsContained(new PointI(33, 9)) || area.IsContained(new PointI(22, 18)) || area.IsContained(new PointI(21, 9)));
            Assert.False(area.Empty);
            // A rect built from (2, 0, 1, 0) reports Empty.
            Assert.True(new RectI(2, 0, 1, 0).Empty);
        }

        [Fact]
        public void CellArithmeticFollowsTheGridWhereYGrowsDownward()
        {
            // Y grows downward: from (3,4), NextTop is (3,3), NextLT is (2,3) and NextRB is (4,5),
            // and Up is the same vector as Top.
            var cell = new PointI(3, 4);
            Assert.Equal(new PointI(3, 3), cell.NextTop);
            Assert.Equal(cell + PointI.Top, cell.NextTop);
            Assert.Equal(PointI.Up, PointI.Top);
            Assert.Equal(cell + PointI.Bottom, cell.NextBottom);
            Assert.Equal(new PointI(2, 3), cell.NextLT);
            Assert.Equal(new PointI(4, 5), cell.NextRB);
            // MatchTestResult: Origin + dir * (i + 1) walks a line of cells.
            Assert.Equal(new PointI(6, 4), cell + PointI.Right * 3);
            Assert.Equal(new PointI(1, 1), cell - new PointI(2, 3));
            // Taxi distance from (3,4) to (1,1) is |3-1| + |4-1| = 5.
            Assert.Equal(5, cell.TaxiDistance(new PointI(1, 1)));
            Assert.True(PointI.MinusOne != PointI.Zero);
            Assert.Equal(new Vector2(3, 4), cell.ToVector2());

            // Character.PlayMove goes to the cell centre; the cell is taken back from it.
            var centre = PointF.FromBaseOffset(cell, Vector2.one / 2f);
            // Half a cell past (3,4) is (3.5,4.5), and building a PointI from that centre gives
            // back (3,4).
            Assert.True(centre.Approximately(new PointF(3.5f, 4.5f)));
            Assert.Equal(cell, new PointI(centre));
            Assert.True((centre - new PointF(3.5f, 4.5f)).Approximately(PointF.Zero));

            // With PointIEqualityComparer, cell and a new (3,4) are one entry, so the set holds
            // that point and NextLeft only.
            var cells = new HashSet<PointI>(PointIEqualityComparer.Default) { cell, new PointI(3, 4), cell.NextLeft };
            Assert.Equal(2, cells.Count);
        }

        [Fact]
        public void PoolsHandBackTheSameObjectsEmptied()
        {
            // Grid.Lock spawns a list from its pool and fills it without clearing first.
            var listPool = new Pool<List<PointI>>();
            var list = listPool.Spawn();
            list.Add(PointI.Zero);
            listPool.Despawn(list);
            // Respawning after a despawn returns the same list emptied, so a caller that fills it
            // without clearing sees no leftovers. With nothing free, Spawn makes a new list.
            var again = listPool.Spawn();
            Assert.Same(list, again);
            Assert.Empty(again);
            Assert.NotSame(again, listPool.Spawn());

            // The type-keyed pool (GameSystem.Pool, HandlerPool) keeps one free list a type.
            var pool = new SyncPool();
            var ints = pool.Spawn<List<int>>();
            ints.Add(1);
            pool.Despawn(ints);
            // SyncPool keeps free objects per type. A List<string> request does not receive the
            // despawned List<int>, but Spawn(typeof(List<int>)) does, emptied. After Clear, no
            // free object remains and a new list is made.
            Assert.NotSame(ints, pool.Spawn<List<string>>());
            var byType = pool.Spawn(typeof(List<int>));
            Assert.Same(ints, byType);
            Assert.Empty(ints);
            pool.Despawn(ints);
            pool.Clear();
            Assert.NotSame(ints, pool.Spawn<List<int>>());
        }

        [Fact]
        public void GroupLinksOverwriteACachedNoAndRefuseCycles()
        {
            var groups = new ObjectGroupManager();
            groups.DefineGroup("Service");
            groups.DefineGroup("Town");
            groups.DefineGroup("Stage");
            // The false answer here must not stick: after SetBottomOf the same query returns true.
            // IsTopOf answers the reverse question.
            Assert.False(groups.IsBottomOf("Town", "Service"));
            groups.SetBottomOf("Town", "Service");
            Assert.True(groups.IsBottomOf("Town", "Service"));
            Assert.True(groups.IsTopOf("Service", "Town"));
            Assert.False(groups.IsBottomOf("Service", "Town"));
            // A link that would close a cycle throws. Links chain, so Stage under Town is also
            // under Service.
            Assert.Throws<Exception>(() => groups.SetBottomOf("Service", "Town"));
            groups.SetBottomOf("Stage", "Town");
            Assert.True(groups.IsBottomOf("Stage", "Service"));
        }

        [Fact]
        public void EnumAndTwoKeyDictionariesFindWhatWasAdded()
        {
            // Add throws ArgumentException on a duplicate key, while AddOrUpdate replaces the
            // value. GetOrDefault on a missing key gives null for a string value.
            var items = new EnumDictionary<Kind, string>();
            items.Add(Kind.Coin, "coin");
            items.Add(Kind.Star, "star");
            Assert.Throws<ArgumentException>(() => items.Add(Kind.Coin, "again"));
            items.AddOrUpdate(Kind.Coin, "gold");
            Assert.True(items.ContainsKey(Kind.Star));
            Assert.False(items.ContainsKey(Kind.Heart));
            Assert.Null(items.GetOrDefault(Kind.Heart));
            Assert.Equal("gold", items[Kind.Coin]);
            Assert.Equal(new[] { Kind.Coin, Kind.Star }, items.Select(pair => pair.Key).OrderBy(k => k));
            Assert.Equal(new[] { "gold", "star" }, items.Values.OrderBy(v => v));

            // BasicStorage.CharacterArrangementInfo: entries are removed while Raw is walked.
            var arrangement = new Melvezo.Dictionary<string, string, int>(null, null);
            arrangement.Add("map1", "Jamie", 1);
            arrangement.Add("map1", "Cat", 2);
            arrangement.Add("map2", "Cat", 3);
            Assert.Throws<ArgumentException>(() => arrangement.Add("map1", "Cat", 4));
            // The inner keys are copied with ToArray before entries are removed. Afterwards map1
            // keeps only its other id, and the removed map2 entry reads as 0.
            foreach (var map in arrangement.Raw.Keys)
                foreach (var id in arrangement.Raw[map].Keys.ToArray())
                    if (id == "Cat") arrangement.Remove(map, id);
            Assert.False(arrangement.Contains("map1", "Cat"));
            Assert.True(arrangement.TryGetValue("map1", "Jamie", out var jamie) && jamie == 1);
            Assert.Equal(0, arrangement.GetOrDefault("map2", "Cat"));

            // TypeListDepot returns the same instance for the same ordered types, with two or
            // three types. Changing the order gives a different instance.
            var depot = new TypeListDepot();
            Assert.Same(depot.Get(typeof(int), typeof(string)), depot.Get(typeof(int), typeof(string)));
            Assert.Same(depot.Get(typeof(int), typeof(string), typeof(Kind)), depot.Get(typeof(int), typeof(string), typeof(Kind)));
            Assert.NotSame(depot.Get(typeof(int), typeof(string)), depot.Get(typeof(string), typeof(int)));
        }

        [Fact]
        public void KeyValueLinesAndVersionsParseThroughTheStringHelpers()
        {
            // Entries are comma-separated and spaces are trimmed. "b" with no '=' and "c=" with an
            // empty value are left out, so only a and Kind remain.
            var line = new KeyValueLine("a = 1, b, c=, Kind=Star");
            Assert.Equal(new[] { "a", "Kind" }, line.KeyValues.Keys);
            Assert.Equal("1", line["a"]);

            // Serialize and Deserialize round-trip the public string, int and enum fields. A comma
            // inside a value makes Serialize throw, and so does serializing Item, which holds a
            // list and a dictionary.
            var row = KeyValueLine.Deserialize<Row>(KeyValueLine.Serialize(new Row { Name = "x", Count = 3, Kind = Kind.Heart }));
            Assert.Equal(("x", 3, Kind.Heart), (row.Name, row.Count, row.Kind));
            Assert.Throws<Exception>(() => KeyValueLine.Serialize(new Row { Name = "a,b" }));
            Assert.Throws<Exception>(() => KeyValueLine.Serialize(new Item()));

            // NumberCompare goes number by number, so 1.10.2 is above 1.9.5. A non-numeric part
            // reads as 0 in Numbers.
            var version = new VersionString("1.10.2");
            Assert.Equal("1.10.2", version.ToString());
            Assert.True(version.NumberCompare(new VersionString("1.9.5")) > 0);
            Assert.Equal(new[] { 1, 0 }, new VersionString("1.beta").Numbers);
        }

        [Fact]
        public void ReplicatorClonesDeepAndCopiesOverTheOriginal()
        {
            var item = new Item { Id = "a" };
            item.Values.Add(1);
            item.Map["k"] = 2;
            // The clone is deep: changing its list and map leaves the original's list and map
            // untouched.
            var clone = Replicator.Clone(item);
            clone.Values.Add(5);
            clone.Map["k"] = 7;
            Assert.Equal(new[] { 1 }, item.Values);
            Assert.Equal(2, item.Map["k"]);

            // ItemEditorDictionaryBase.CopyItem writes the edited copy over the kept original.
            KeyItemReplicator.Copy(clone, item);
            Assert.Equal(new[] { 1, 5 }, item.Values);
            Assert.Equal(7, item.Map["k"]);
            clone.Values.Clear();
            Assert.Equal(2, item.Values.Count);
        }
    }

    [Collection("Global")]
    public class FoundationSceneTests
    {
        [Fact]
        public void ChildrenAreFoundByNameAndPathEvenWhenInactive()
        {
            var root = new GameObject("UIRoot");
            try
            {
                var dialog = root.AddChild("Dialog");
                var ok = dialog.AddChild("OkButton");
                var label = ok.AddChild("Label");
                // Dialog is set inactive; the lookups below must still reach its children.
                dialog.transform.SetActive(false);

                Assert.False(dialog.transform.GetActiveSelf());
                Assert.Same(label.transform, root.FindChildByName("Label"));
                Assert.Same(ok.transform, root.transform.FindChildByPath("Dialog/OkButton"));
                Assert.NotNull(root.transform.FindChildByPath<Transform>("Dialog/OkButton/Label"));
                // FindChildByPath also matches a path that skips levels, such as Dialog/Label, but
                // not a reversed path.
                Assert.Same(label.transform, root.transform.FindChildByPath("Dialog/Label"));
                Assert.Null(root.transform.FindChildByPath("OkButton/Dialog"));
                Assert.Equal("UIRoot/Dialog/OkButton/Label", label.transform.GetFullName());
                Assert.Same(ok, GameObjectEx.Find("UIRoot/Dialog/OkButton"));
                // One Transform is found here even though Dialog also has a grandchild.
                Assert.Single(dialog.transform.FindChilds<Transform>());

                // ToggleActive flips activeSelf from true to false, and ClearChildren leaves
                // childCount at 0.
                ok.transform.ToggleActive();
                Assert.False(ok.activeSelf);
                dialog.transform.ClearChildren();
                Assert.Equal(0, dialog.transform.childCount);
            }
            finally
            {
                // Destroys the root and everything under it even if an assertion failed.
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
