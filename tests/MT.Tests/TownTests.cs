/*
 * Covers two model paths: loading a town map into the grid and its props, and keeping a costume
 * part through save and reload. The first test writes a small map into the build output, loads it
 * into a TownWorld and fills a GridMap and a prop view from it. It then checks which cells are
 * blocked, the cell and world coordinate round trip, draw order and the freeing of a hidden prop's
 * cells. The second test sets a jacket, saves, resets and reloads it, then takes it off. Both lean
 * on process-wide GameSystem state.
 */
using System;
using System.IO;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    /// <summary>
    /// xUnit runs classes in the same named collection one at a time, so this class never overlaps
    /// UITests on the shared GameSystem state.
    /// </summary>
    [Collection("Global")]
    public class TownTests
    {
        /// <summary>
        /// Four by four grid: the two-wide sofa at (1,1) is expected to cover (1,1) and (2,1). The
        /// rug is movable, the box inactive and the lamp sits at the origin in front of the sofa.
        /// </summary>
        const string MAP = @"{
  ""Grid"": { ""Size"": { ""x"": 4, ""y"": 4 }, ""CellSize"": { ""x"": 1, ""y"": 0.5 } },
  ""Props"": [
    { ""Name"": ""Sofa"", ""Size"": { ""x"": 2, ""y"": 1 }, ""Bottom"": { ""x"": 1, ""y"": 1 }, ""Scale"": { ""x"": 1, ""y"": 1, ""z"": 1 } },
    { ""Name"": ""Rug"", ""IsMovable"": true, ""Bottom"": { ""x"": 0, ""y"": 3 }, ""Scale"": { ""x"": 1, ""y"": 1, ""z"": 1 } },
    { ""Name"": ""Box"", ""IsActive"": false, ""Bottom"": { ""x"": 3, ""y"": 3 }, ""Scale"": { ""x"": 1, ""y"": 1, ""z"": 1 } },
    { ""Name"": ""Lamp"", ""Bottom"": { ""x"": 0, ""y"": 0 }, ""Scale"": { ""x"": 1, ""y"": 1, ""z"": 1 } }
  ]
}";

        [Fact]
        public void TownMapPlacesItsPropsOnTheGrid()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Town", "Data", "TownTestsMap.json");
            // The output folder may lack Resources/Town/Data, and WriteAllText would fail without
            // it; CreateDirectory does nothing if the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, MAP);

            var root = new GameObject("TownTestsRoot");
            var gridMap = new GameObject("GridMap").AddComponent<GridMap>();
            gridMap.transform.SetParent(root.transform);
            var propView = new GameObject("PropView");
            propView.transform.SetParent(root.transform);

            var world = new TownWorld(new System.Collections.Generic.Dictionary<string, UnityEngine.U2D.SpriteAtlas>());
            // A map name with no file behind it makes Load return false rather than throw.
            Assert.False(TownStorage.Load("Assets/MT/Resources/Town/Data/NoSuchMap.json", world));
            Assert.True(TownStorage.Load("Assets/MT/Resources/Town/Data/TownTestsMap.json", world));
            // Grid info is applied before the props are placed, and UpdateMovableState runs only
            // after both, so cell state reflects every placed prop.
            world.ApplyGridMapInfo(gridMap);
            var props = world.ApplyTownSprite(propView, TownViewType.Prop);
            gridMap.UpdateMovableState();

            // The sofa blocks both of its cells; a movable rug and a hidden box block nothing.
            Assert.False(gridMap.Cells[new PointI(1, 1)].IsMovable);
            Assert.False(gridMap.Cells[new PointI(2, 1)].IsMovable);
            Assert.True(gridMap.Cells[new PointI(0, 3)].IsMovable);
            Assert.True(gridMap.Cells[new PointI(3, 3)].IsMovable);
            // The box's false IsActive leaves its game object inactive, which is also why its cell
            // stays free.
            Assert.False(props.Find(x => x.name == "Box").gameObject.activeSelf);

            // A cell centre maps back to its cell; the front prop (smaller x + y) draws over the sofa.
            var cell = new PointI(2, 3);
            Assert.Equal(cell, gridMap.TransWorldToCellBaseCoord(gridMap.TransCellCenterToWorldCoord(cell)));
            // The lamp at (0,0) has x + y = 0 against the sofa's 1 + 1 = 2, so it must get the
            // higher sorting order.
            GridMap.UpdateSortingOrder(root, false);
            var lamp = props.Find(x => x.name == "Lamp").GetComponent<SpriteRenderer>().sortingOrder;
            var sofa = props.Find(x => x.name == "Sofa").GetComponent<SpriteRenderer>().sortingOrder;
            Assert.True(lamp > sofa);

            // Hiding the sofa frees its cells.
            var sofaProp = props.Find(x => x.name == "Sofa").GetComponent<Prop>();
            // Removing grid info alone does not refresh the cells; the following
            // UpdateMovableState recomputes them.
            GridMap.RemoveSpriteGridInfo(TownViewType.Prop, sofaProp);
            gridMap.UpdateMovableState();
            Assert.True(gridMap.Cells[new PointI(1, 1)].IsMovable);

            UnityEngine.Object.DestroyImmediate(root);
            File.Delete(file);
        }

        [Fact]
        public void CostumePartChangedIsKeptAndTakenOff()
        {
            GameSystem.Initialize();
            var storage = new CostumeStorage();
            try
            {
                storage.MakeDefault();
                var wardrobe = new WardrobeModule();
                // A unique key has three slash-separated parts, type, owner and id; the two-part
                // key below throws FormatException.
                var jacket = CostumeItem.FromUniqueKey("Jacket/jamie/439");
                Assert.Equal(new CostumeItem(CostumeItemType.Jacket, "jamie", "439"), jacket);
                Assert.Throws<FormatException>(() => CostumeItem.FromUniqueKey("Jacket/jamie"));

                // Set returns true when it changes the part and false when the same item is set
                // again.
                Assert.True(wardrobe.Set(CostumeItemType.Jacket, "jamie", jacket));
                Assert.False(wardrobe.Set(CostumeItemType.Jacket, "jamie", jacket));
                storage.Save();

                storage.MakeDefault();
                // The wardrobe sees the reset storage without being handed it, so the saved state
                // below is what brings the jacket back.
                Assert.Equal(CostumeItemType.Unknown, wardrobe.Get(CostumeItemType.Jacket, "jamie").ItemType);
                Assert.True(storage.Load());
                Assert.Equal(jacket, wardrobe.Get(CostumeItemType.Jacket, "jamie"));

                // An empty id takes the part off.
                Assert.True(wardrobe.Set(CostumeItemType.Jacket, "jamie", ""));
                Assert.Null(wardrobe.Get(CostumeItemType.Jacket, "jamie").GetValidCostumeId());
            }
            finally
            {
                // The saved data is deleted, and defaults are restored in memory so later tests
                // start from an empty wardrobe.
                storage.Delete();
                storage.MakeDefault();
                GameSystem.Cleanup();
            }
        }
    }
}
