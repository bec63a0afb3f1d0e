/*
 * Loads and tears down the 2D town scene for one region map. LoadScene resolves the map, reads its
 * JSON into a new TownWorld and passes it to ApplyTownWorldForGame. That method clears the floor,
 * under-prop, prop and character layers, rebuilds them, then replays the saved prop-change history
 * for that region map. Messages raised while the module is not yet registered are queued and only
 * dispatched once the app state switches to Town. Loaded sprite atlases are kept in a shared
 * dictionary until ClearAtalses unloads them.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.U2D;
using MT.Common;
using MT.Model;

namespace MT
{
    public class TownModule : Module
    {
        /// <summary>
        /// Dispatched at the end of every successful LoadScene. RegionId is the region that was
        /// just applied.
        /// </summary>
        public class LoadCompleted : MessageBase
        {
            public string RegionId;
        }

        public const string DEFAULT_REGION_ID = "JamieHouse";
        public const string OPENNING_CUTSCENE_REGION_ID = "RunwayHall";

        private const string LOAD_FOLDER_PATH = "Assets/MT/Resources/Town/Data";
        private const string TOWN_BGM_PREFIX = "TownBgm_";

        [Requirement]
        private WardrobeModule wardrobeModule;
        [Injection] private CharacterViewModule characterViewModule;

        [SceneObject("2DRoot")] private GameObject root;
        [SceneObject("2DRoot/Camera")] private Camera camera;
        [GameObject("2DRoot", "ScreenBorder")] private RectTransform screenBorderRectTr;
        [GameObject("2DRoot", "GridMap")] private GridMap gridMap;
        [GameObject("2DRoot", "FloorView")] private GameObject floorView;
        [GameObject("2DRoot", "UnderPropView")] private GameObject underPropView;
        [GameObject("2DRoot", "PropView")] private GameObject propView;
        [GameObject("2DRoot", "CharacterView")] private GameObject characterView;

        [SceneObject("UIRoot/CustomDialogCanvas")] private Canvas customDialogCanvas;

        /// <summary>
        /// Set only after the first LoadScene in OnRegistered has returned, so everything that load
        /// raises goes into msgQueue instead of being dispatched.
        /// </summary>
        private bool isRegistered = false;
        /// <summary>
        /// The three lists are the transforms built by TownWorld.ApplyTownSprite for each layer.
        /// InitializeTown sets them to null, and FindObjectFromScene searches them by name.
        /// </summary>
        private List<Transform> floorObjects = null;
        private List<Transform> underPropObjects = null;
        private List<Transform> propObjects = null;

        /// <summary>
        /// Holds the region that was current before the latest ApplyTownWorldForGame.
        /// </summary>
        private string lastRegionId = null;
        private string currentRegionId = null;
        private string currentMap = null;
        private string currentBgmName = null;
        private TownWorld currentTownWorld = null;

        /// <summary>
        /// The same dictionary is passed to every TownWorld that LoadScene builds. It is emptied
        /// only by ClearAtalses.
        /// </summary>
        private Dictionary<string, SpriteAtlas> atlases = new Dictionary<string, SpriteAtlas>();
        /// <summary>
        /// Holds UpdateUnlockableQuestCall and LoadCompleted messages created before registration.
        /// They are flushed in first-in, first-out order by the StateChanged handler.
        /// </summary>
        private Queue<MessageBase> msgQueue = new Queue<MessageBase>();


        public override void OnRegistered()
        {
            string regionId;
            // On the first cutscene the opening region is always used. Otherwise the stored
            // last-visited region is tried, falling back to DEFAULT_REGION_ID when it is empty or
            // still locked.
            if (TownTutorial.IsFirstCutscene())
            {
                regionId = OPENNING_CUTSCENE_REGION_ID;
            }
            else
            {
                var lastVisitRegionId = BasicStorage.GetLastVisitRegionId();
                regionId = !lastVisitRegionId.IsNullOrEmpty() ? lastVisitRegionId : DEFAULT_REGION_ID;
                regionId = StoryStorage.CheckRegionUnlocked(regionId) ? regionId : DEFAULT_REGION_ID;
            }

            // The first map of the region is used, the load is not forced, quests are updated,
            // characters are included and resources are not unloaded.
            LoadScene(regionId, null, false, true, false, false);
            isRegistered = true;
        }

        public override void OnUnregistering()
        {
            SoundModule.StopBGM(0f);
            // Clears the scene layers and characters before the atlases are unloaded, so nothing
            // still built from them stays in the scene.
            InitializeTown();
            ClearAtalses();
            customDialogCanvas.SetActive(false);
        }

        [DevCommand("MT", "지역맵 로드")]
        private void LoadScene_Dev(string regionId)
        {
            if (!GameDB.RegionTable.IdMap.ContainsKey(regionId))
            {
                return;
            }

            // forcedLoad is true here, so the region is reloaded even when it is already the
            // current region and map.
            LoadScene(regionId, null, true, true, false, false);
        }

        [Handler]
        private void Handler(AppStateModule.StateChanged msg)
        {
            // Queued messages wait until both registration has finished and the state is Town. A
            // Town state change that arrives before registration leaves the queue untouched.
            if (!isRegistered)
            {
                return;
            }

            if (msg.State != AppStateModule.State.Town)
            {
                return;
            }

            while (0 < msgQueue.Count)
            {
                var msgBase = msgQueue.Dequeue();
                // Each queued message gets the same 0.1 second delay as a direct dispatch in
                // LoadScene.
                msgBase.DelayedDispatch(0.1f);
            }
        }


        /// <summary>
        /// 지역맵을 로드한다.
        /// </summary>
        public bool LoadScene(string regionId, string map = null, bool forcedLoad = false, bool doQuestUpdate = true, bool exceptCharacter = false, bool doResourceUnload = false)
        {
            // With no map given, the region's first entry in Maps is used. The same first-map rule
            // decides whether GetRegionMapKey appends the map name.
            map = !map.IsNullOrEmpty() ? map : GameDB.RegionTable[regionId].Maps[0];
            if (!forcedLoad)
            {
                // An unforced load of the region and map already shown returns false without
                // touching the scene, storage, music or messages.
                if (regionId == currentRegionId && map == currentMap)
                {
                    return false;
                }
            }

            // The drag threshold scales with screen density. For example, 320 dpi gives 32 pixels
            // and 160 dpi gives 16.
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = Mathf.RoundToInt(Screen.dpi / 10f);

            if (doResourceUnload)
            {
                // Atlases are dropped before the new TownWorld is built, so it starts from an
                // empty dictionary.
                ClearAtalses();
            }

            var townWorld = new TownWorld(atlases);
            var filePath = $"{LOAD_FOLDER_PATH}/{map}.json";
            // When the file fails to load, the method returns false before the current scene is
            // cleared, so the previous town stays visible.
            if (!TownStorage.Load(filePath, townWorld))
            {
                return false;
            }

            ApplyTownWorldForGame(townWorld, regionId, map, exceptCharacter);

            BasicStorage.LastVisitStoryId = regionId;
            StorageModule.Save<BasicStorage>();

            new TownCameraController.ReinitializeCall().Dispatch(null);

            if (doResourceUnload)
            {
                // Unused assets and garbage are released only after the old layer objects have
                // been replaced.
                Resources.UnloadUnusedAssets();
                GC.Collect();
            }

            // Music restarts only when the region names a BGM that differs from the one playing.
            // Changing maps within one region, or moving to a region with no BgmName, keeps the
            // current track.
            if (!GameDB.RegionTable[regionId].BgmName.IsNullOrEmpty() && GameDB.RegionTable[regionId].BgmName != currentBgmName)
            {
                currentBgmName = GameDB.RegionTable[regionId].BgmName;
                SoundModule.PlayBGM(TOWN_BGM_PREFIX + currentBgmName);
            }

            if (doQuestUpdate)
            {
                // Event regions skip the unlockable-quest update entirely.
                if (!IsEventRegion(regionId))
                {
                    var call = new StoryQuest.UpdateUnlockableQuestCall();
                    if (isRegistered)
                    {
                        call.DelayedDispatch(0.1f);
                    }
                    else
                    {
                        msgQueue.Enqueue(call);
                    }
                }
            }

            var loadCompleted = new LoadCompleted() { RegionId = regionId };
            if (isRegistered)
            {
                loadCompleted.DelayedDispatch(0.1f);
            }
            else
            {
                msgQueue.Enqueue(loadCompleted);
            }

            return true;
        }

        public string GetLastRegionId()
        {
            return lastRegionId;
        }

        public string GetCurrentRegionId()
        {
            return currentRegionId;
        }

        public string GetCurrentMap()
        {
            return currentMap;
        }

        /// <summary>
        /// Before any town BGM has been set, currentBgmName is null and the result is the prefix
        /// alone.
        /// </summary>
        public string GetCurrentBGM()
        {
            return TOWN_BGM_PREFIX + currentBgmName;
        }

        public TownWorld GetCurrentTownWorld()
        {
            return currentTownWorld;
        }


        /// <summary>
        /// Returns the first transform in the chosen layer whose GameObject name matches exactly.
        /// It returns null for an empty name, an unsupported view type or no match.
        /// </summary>
        public Transform FindObjectFromScene(TownViewType viewType, string name)
        {
            if (name.IsNullOrEmpty())
            {
                return null;
            }

            List<Transform> target;
            switch (viewType)
            {
                case TownViewType.Prop:
                    target = propObjects;
                    break;
                case TownViewType.UnderProp:
                    target = underPropObjects;
                    break;
                case TownViewType.Floor:
                    target = floorObjects;
                    break;
                default:
                    Debug.LogError("유효하지 않은 ViewType으로부터 GameObject를 찾으려 했습니다. VeiwType: " + viewType);
                    return null;
            }

            return target.Find(x => x.name == name);
        }

        public void AddOrUpdatePropChangeHistory(PropChangeData data)
        {
            // History is keyed by the current region and map, so nothing can be recorded before
            // the first successful load.
            if (currentRegionId.IsNullOrEmpty())
            {
                Debug.LogError("프랍 변경 히스토리를 저장하기 위해선 지역맵이 로드되어야 합니다.");
                return;
            }

            var regionMapKey = GetRegionMapKey(currentRegionId, currentMap);
            if (!StoryStorage.PropChangeHistory.ContainsKey(regionMapKey))
            {
                StoryStorage.PropChangeHistory.Add(regionMapKey, new List<PropChangeData>());
            }

            // Entries are matched by PropName, so each prop has at most one entry per region map.
            // A later change overwrites its view type, active flag and delay.
            var history = StoryStorage.PropChangeHistory[regionMapKey].Find(x => x.PropName == data.PropName);
            if (history != null)
            {
                history.ViewType = data.ViewType;
                history.PropName = data.PropName;
                history.IsActive = data.IsActive;
                history.Delay = data.Delay;
            }
            else
            {
                // Stores data.Clone() rather than the caller's object.
                StoryStorage.PropChangeHistory[regionMapKey].Add(data.Clone());
            }

            StorageModule.Save<StoryStorage>();

        }

        public void ReapplyCurrentTownCharacter()
        {
            // Needs a loaded region, map and TownWorld. Before the first load this does nothing.
            if (currentRegionId.IsNullOrEmpty() || currentMap.IsNullOrEmpty() || currentTownWorld == null)
            {
                return;
            }            

            // Rebuilds only the characters of the current town, leaving the floor and prop layers
            // untouched.
            characterViewModule.ClearViewModule(false);
            currentTownWorld.ApplyTownCharacter(characterView, currentRegionId);
            characterViewModule.ApplyCharacterArrangement(currentRegionId, currentMap);
        }

        /// <summary>
        /// Compares the raw current region id with a fixed id. IsEventRegion instead compares after
        /// StoryStorage.GetCorrectedRegionId.
        /// </summary>
        public bool IsFixedCameraRegion()
        {
            return currentRegionId == "JustinStudio";
        }

        public static bool IsEventRegion(string regionId)
        {
            return StoryStorage.GetCorrectedRegionId(regionId) == "JustinStudio";
        }

        public static void CorrectLastVisitRegionId()
        {
            // If the last visited region is an event region, it is replaced with DEFAULT_REGION_ID
            // and saved.
            if (IsEventRegion(BasicStorage.LastVisitStoryId))
            {
                BasicStorage.LastVisitStoryId = DEFAULT_REGION_ID;
                StorageModule.Save<BasicStorage>();
            }
        }

        /// <summary>
        /// The key is the region id alone for its first map, or region and map joined by an
        /// underscore otherwise. For example, region R with Maps[0] = "M1" gives "R" for a null map
        /// or "M1", and "R_M2" for "M2". It returns null for an empty or unknown region.
        /// </summary>
        public static string GetRegionMapKey(string regionId, string map)
        {
            if (regionId.IsNullOrEmpty())
            {
                return null;
            }

            if (!GameDB.RegionTable.IdMap.ContainsKey(regionId))
            {
                return null;
            }

            if (map.IsNullOrEmpty() || map == GameDB.RegionTable[regionId].Maps[0])
            {
                return regionId;
            }

            return $"{regionId}_{map}";
        }


        private void InitializeTown()
        {
            if (floorObjects != null)
            {
                floorObjects.Clear();
                floorObjects = null;
            }

            // Children are destroyed from the last index to the first. The same clear-then-destroy
            // step is repeated for each of the three layers.
            for (var i = floorView.transform.childCount - 1; 0 <= i ; i--)
            {
                UnityEngine.Object.Destroy(floorView.transform.GetChild(i).gameObject);
            }

            if (underPropObjects != null)
            {
                underPropObjects.Clear();
                underPropObjects = null;
            }

            for (var i = underPropView.transform.childCount - 1; 0 <= i; i--)
            {
                UnityEngine.Object.Destroy(underPropView.transform.GetChild(i).gameObject);
            }

            if (propObjects != null)
            {
                propObjects.Clear();
                propObjects = null;
            }

            for (var i = propView.transform.childCount - 1; 0 <= i; i--)
            {
                UnityEngine.Object.Destroy(propView.transform.GetChild(i).gameObject);
            }

            characterViewModule.ClearViewModule(true);
            // Resets the grid to PointI.Zero before ApplyGridMapInfo fills it for the new town.
            gridMap.Initialize(PointI.Zero);
        }

        private void ApplyTownWorldForGame(TownWorld townWorld, string regionId, string map, bool exceptCharacter = false)
        {
            InitializeTown();

            // Region and map state is updated before any Apply call, so GetCurrentRegionId already
            // returns the new region while the layers are being built.
            lastRegionId = currentRegionId;
            currentRegionId = regionId;
            currentMap = map;
            currentTownWorld = townWorld;
            townWorld.ApplyMainCameraInfo(camera.gameObject);
            townWorld.ApplyScreenBorderInfo(screenBorderRectTr.gameObject);
            townWorld.ApplyGridMapInfo(gridMap);
            floorObjects = townWorld.ApplyTownSprite(floorView, TownViewType.Floor, regionId, map);
            underPropObjects = townWorld.ApplyTownSprite(underPropView, TownViewType.UnderProp, regionId, map);
            propObjects = townWorld.ApplyTownSprite(propView, TownViewType.Prop, regionId, map);
            // Movable cells are computed once all three sprite layers exist. They are computed
            // again after the history replay in ApplyPropChangeHistory.
            gridMap.UpdateMovableState();
                
            // With exceptCharacter set, the character layer stays cleared from InitializeTown.
            if (!exceptCharacter)
            {
                townWorld.ApplyTownCharacter(characterView, regionId);
                characterViewModule.ApplyCharacterArrangement(regionId, map);
            }
            
            // Runs after the layers and characters are built, because it looks props up in the
            // lists filled above. Sorting order is updated last so it covers both the props and
            // the characters.
            ApplyPropChangeHistory(regionId, map);
            GridMap.UpdateSortingOrder(root, false);
        }

        private void ApplyPropChangeHistory(string regionId, string map)
        {
            var regionMapKey = GetRegionMapKey(regionId, map);
            if (regionMapKey.IsNullOrEmpty() || !StoryStorage.HasPropChangeHistory(regionMapKey))
            {
                return;
            }

            var history = StoryStorage.GetPropChangeHistory(regionMapKey);
            foreach (var data in history)
            {
                var transform = FindObjectFromScene(data.ViewType, data.PropName);
                // A history entry whose prop is not in the loaded layers is logged and skipped,
                // and it remains in storage.
                if (transform == null)
                {
                    Debug.LogWarning("씬에 로드되지 않은 프랍의 상태를 변경하려 했습니다. PropName: " + data.PropName);
                    continue;
                }

                transform.SetActive(data.IsActive);

                var prop = transform.GetComponent<Prop>();
                // Activating a prop adds its grid info and deactivating it removes that info, so
                // the movable-state update below reflects the saved visibility.
                if (data.IsActive)
                {
                    GridMap.AddSpriteGridInfo(data.ViewType, prop);
                }
                else
                {
                    GridMap.RemoveSpriteGridInfo(data.ViewType, prop);
                }
            }

            gridMap.UpdateMovableState();
        }

        private void ClearAtalses()
        {
            foreach (var kv in atlases)
            {
                // Every atlas collected across loads is unloaded, and the dictionary is emptied so
                // the next TownWorld starts with none.
                Resources.UnloadAsset(kv.Value);
            }
            atlases.Clear();
        }
    }
}
