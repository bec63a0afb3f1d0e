/*
 * Shows the world map and moves the town between regions. Show spawns the map prefab, rebuilds one
 * button per visible region from a hidden template, then waits frame by frame until the view
 * closes or a region is chosen. The click handler makes that choice through selectedRegionId, so
 * Show and the handler work together through that field. After closing, Show sends WorldMapClosed
 * and, if a different region was chosen, runs ChangeTo. ChangeTo sends RegionUpdating and loads
 * the region's scene, behind a Focus transition unless told otherwise.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The world map: a button for each region shown on it (RegionTable.WorldMapVisible); an
    /// unlocked region (or the default one) is moved to, a locked one is reported as UnselectableRegionClicked.
    /// </summary>
    public class WorldMapModule : Module
    {
        public class WorldMapClosed : MessageBase { }

        public class RegionUpdating : MessageBase
        {
            public string Before;
            public string After;
        }

        public class UnselectableRegionClicked : MessageBase
        {
            public string RegionId;
        }

        private const string PREFAB = "Town/WorldMap";
        private const string PARENT = "UIRoot/TownCanvas";

        [Injection] private TownModule townModule;

        private GameObject view;
        private string selectedRegionId;

        public override void OnUnregistering()
        {
            CloseView();
        }

        public bool IsWorldMapOpened()
        {
            return view != null;
        }

        public IEnumerator Show()
        {
            // A second Show while the map is open returns at once.
            if (IsWorldMapOpened()) yield break;

            view = PrefabPool.Spawn(PREFAB, PARENT, "WorldMap");
            var regions = view.transform.Find("Regions");
            var template = regions.Find("Region").gameObject;
            // The template stays hidden, so it never appears as a region of its own.
            template.SetActive(false);
            // Clears buttons left in the spawned view; Object.Destroy takes effect later, so
            // destroying while iterating skips no child.
            foreach (Transform old in regions)
            {
                if (old.gameObject != template) Object.Destroy(old.gameObject);
            }
            foreach (var row in GameDB.RegionTable.Rows)
            {
                if (!row.WorldMapVisible) continue;
                var button = Object.Instantiate(template, regions);
                // The button's name is the region id, which the click handler reads back.
                button.name = row.Id;
                button.SetActive(true);
                var text = button.GetComponentInChildren<Text>();
                if (text != null) text.text = row.Id;
                var current = button.transform.Find("Current");
                // Marks the button of the town's current region.
                if (current != null) current.gameObject.SetActive(row.Id == townModule.GetCurrentRegionId());
            }

            // Cleared so that a choice from an earlier opening is not taken; the wait below ends
            // on a choice, or on closing, which sets view to null.
            selectedRegionId = null;
            while (view != null && selectedRegionId == null) yield return WaitFor.Update();
            CloseView();
            new WorldMapClosed().Dispatch();

            // Closing without a choice, or choosing the current region, only closes the map.
            if (selectedRegionId != null && selectedRegionId != townModule.GetCurrentRegionId())
            {
                yield return ChangeTo(selectedRegionId);
            }
        }

        /// <summary>
        /// Moves the town to a region (its first map when map is null), behind a transition.
        /// </summary>
        public IEnumerator ChangeTo(string regionId, string map = null, bool useTransition = true, bool forcedLoad = false, bool doResourceUnload = false)
        {
            var before = townModule.GetCurrentRegionId();
            // Sent before loading, carrying the region being left and the one being entered.
            new RegionUpdating { Before = before, After = regionId }.Dispatch();
            if (useTransition)
            {
                // The load runs inside the transition, so the scene changes while the screen is
                // covered.
                yield return TransitionManager.PlayTransition(TransitionType.Focus, () => townModule.LoadScene(regionId, map, forcedLoad, true, false, doResourceUnload));
            }
            else
            {
                townModule.LoadScene(regionId, map, forcedLoad, true, false, doResourceUnload);
            }
        }

        [Handler]
        private void Handler(InputAssistant.Clicked msg)
        {
            // Ignores clicks on anything outside the open map.
            if (view == null || msg.GameObject == null || !msg.GameObject.transform.IsChildOf(view.transform)) return;

            if (msg.GameObject.name == "CloseButton")
            {
                CloseView();
                return;
            }

            var regionId = msg.GameObject.name;
            // Children whose name is not a region id are ignored.
            if (!GameDB.RegionTable.IdMap.ContainsKey(regionId)) return;
            // The default region is never stored as unlocked, but the town always falls back to it.
            if (StoryStorage.CheckRegionUnlocked(regionId) || regionId == TownModule.DEFAULT_REGION_ID) selectedRegionId = regionId;
            else new UnselectableRegionClicked { RegionId = regionId }.Dispatch();
        }

        private void CloseView()
        {
            if (view == null) return;
            PrefabPool.Despawn(view);
            view = null;
        }
    }
}
