/*
 * Edit-mode tool that keeps a town scene under "Root" in step with its grid and saves or loads it
 * as a TownWorld. Scene objects, spine character wrappers and sprite atlases live in static
 * fields, so every method works on one shared scene. InitializeSceneObjects must run before the
 * other static methods, since they use the objects it finds. Each frame, unless stopUpdate is set,
 * Update snaps props to grid cells, syncs spine wrappers with the character view's children and
 * refreshes movable cells. SaveToJson and LoadFromJson go through ExtractTownWorld and
 * ApplyTownWorld, which handle the same parts in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.U2D;

namespace MT
{
    [ExecuteInEditMode]
    public class TownEditorManager : UnityComponent
    {
        public const string DEFAULT_SAVE_FOLDER_PATH = "Assets/MT/Resources/Town/Data";

        public const float INITIAL_CAMERA_SIZE = 3.0f;
        public const float INITIAL_SCREEN_BORDER_WIDTH = 20.0f;
        public const float INITIAL_SCREEN_BORDER_HEIGHT = 20.0f;

        public static TownStorage TownStorage = new TownStorage();
        /// <summary>
        /// Spine wrappers keyed by character name, which is also their transform's name;
        /// UpdateCharacterView creates and prunes entries, and InitializeViewObject cleans them all
        /// up.
        /// </summary>
        private static Dictionary<string, CompositeSpineCharacter> spineCharacters = new Dictionary<string, CompositeSpineCharacter>();
        /// <summary>
        /// The same dictionary is handed to every TownWorld and is unloaded in OnDestroy.
        /// </summary>
        private static Dictionary<string, SpriteAtlas> atlases = new Dictionary<string, SpriteAtlas>();

        [Requirement] private SpineModule spineModule;

        /// <summary>
        /// Set only by InitializeSceneObjects; GameObject.Find returns null when a path is missing,
        /// and the update methods check for that.
        /// </summary>
        private static GameObject root;
        public static GameObject Root
        {
            get { return root; }
        }

        private static GameObject mainCamera;
        public static GameObject MainCamera
        {
            get { return mainCamera; }
        }

        private static GameObject screenBorder;
        public static GameObject ScreenBorder
        {
            get { return screenBorder; }
        }

        private static GameObject gridMap;
        public static GameObject GridMap
        {
            get { return gridMap; }
        }

        private static GameObject floorView;
        public static GameObject FloorView
        {
            get { return floorView; }
        }

        private static GameObject underPropView;
        public static GameObject UnderPropView
        {
            get { return underPropView; }
        }

        private static GameObject propView;
        public static GameObject PropView
        {
            get { return propView; }
        }

        private static GameObject characterView;
        public static GameObject CharacterView
        {
            get { return characterView; }
        }

        /// <summary>
        /// Skips Update while a setup, save or load is running.
        /// </summary>
        private static bool stopUpdate = false;

        /// <summary>
        /// Finds the objects by fixed paths, then resets camera, border and grid and empties every
        /// view; emptying the character view also disposes all spine wrappers. A missing path
        /// leaves its reference null and makes the matching reset throw.
        /// </summary>
        public static void InitializeSceneObjects()
        {
            stopUpdate = true;
            root = GameObject.Find("Root");
            mainCamera = GameObject.Find("Root/Camera");
            screenBorder = GameObject.Find("Root/ScreenBorder");
            gridMap = GameObject.Find("Root/GridMap");
            floorView = GameObject.Find("Root/FloorView");
            underPropView = GameObject.Find("Root/UnderPropView");
            propView = GameObject.Find("Root/PropView");
            characterView = GameObject.Find("Root/CharacterView");

            InitializeMainCamera();
            InitializeScreenBorder();
            InitializeGridMap();
            InitializeViewObject(FloorView);
            InitializeViewObject(UnderPropView);
            InitializeViewObject(PropView);
            InitializeViewObject(CharacterView);
            Debug.Log("Scene is Initialized successfully!");
            stopUpdate = false;
        }

        public static void SaveToJson(string path)
        {
            stopUpdate = true;
            TownWorld townWorld = ExtractTownWorld();
            TownStorage.Save(path, townWorld);
            stopUpdate = false;
        }

        /// <summary>
        /// The scene is cleared before reading, so if TownStorage.Load returns false the scene
        /// stays empty and does not keep its old content.
        /// </summary>
        public static void LoadFromJson(string path)
        {
            stopUpdate = true;
            InitializeSceneObjects();
            TownWorld townWorld = new TownWorld(atlases);

            if (TownStorage.Load(path, townWorld))
            {
                ApplyTownWorld(townWorld);
                UpdateSortingOrder();
            }

            stopUpdate = false;
        }

        /// <summary>
        /// Children are matched by name; characters whose names are absent from positions stay
        /// where they are.
        /// </summary>
        public static void UpdateCharacterPositions(Dictionary<string, Vector3> positions)
        {
            if (CharacterView == null)
                return;

            foreach (Transform character in CharacterView.transform)
            {
                if (positions.ContainsKey(character.name))
                {
                    character.localPosition = positions[character.name];
                }
            }
        }

        /// <summary>
        /// Grid info is read again from the scene before sorting orders are recomputed.
        /// </summary>
        public static void UpdateSortingOrder()
        {
            MT.GridMap.ExtractGridInfoForEditor(Root);
            MT.GridMap.UpdateSortingOrder(Root, false);
        }

        /// <summary>
        /// Runs the same steps as Update, but without the stopUpdate check.
        /// </summary>
        public static void UpdateTownView()
        {
            UpdateViewAndGirdMap(floorView);
            UpdateViewAndGirdMap(underPropView);
            UpdateViewAndGirdMap(propView);
            UpdateCharacterView();
            UpdateMovableState();
        }

        /// <summary>
        /// Dictionary.Add throws if the id is already registered, which is why UpdateCharacterView
        /// checks ContainsKey first.
        /// </summary>
        public static void AddNewTownCharacter(string characterId, CompositeSpineCharacter spineCharacter)
        {
            spineCharacters.Add(characterId, spineCharacter);
            UpdateSortingOrder();
        }

        public static CompositeSpineCharacter FindSpineCharacter(string name)
        {
            return spineCharacters.GetOrDefault(name);
        }

        /// <summary>
        /// Loads the tables that the character and spine lookups in UpdateCharacterView read.
        /// </summary>
        protected override void OnInitialized()
        {
            GameDB.Initialize();
            SpineDB.Load();
        }

        /// <summary>
        /// Views are checked for null because InitializeSceneObjects may never have run; clearing
        /// the character view also cleans up its spine wrappers before their objects are destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (FloorView != null)
            {
                InitializeViewObject(FloorView);
            }
            if (UnderPropView != null)
            {
                InitializeViewObject(UnderPropView);
            }
            if (PropView != null)
            {
                InitializeViewObject(PropView);
            }
            if (CharacterView != null)
            {
                InitializeViewObject(CharacterView);
            }

            foreach (KeyValuePair<string, SpriteAtlas> atlas in atlases)
            {
                Resources.UnloadAsset(atlas.Value);
            }

            base.OnDestroy();
        }

        void Update()
        {
            if (stopUpdate)
                return;

            UpdateViewAndGirdMap(FloorView);
            UpdateViewAndGirdMap(UnderPropView);
            UpdateViewAndGirdMap(PropView);
            UpdateCharacterView();
            UpdateMovableState();
        }

        /// <summary>
        /// Each child must carry a Prop. Children with OffsetFromPosition set, or whose Bottom cell
        /// lies outside the grid, keep their position. The rest go to the cell centre moved 0.25
        /// down, plus Offset, with z set to 0. Example: centre (1.0, 2.0) and Offset (0.1, 0.0)
        /// give (1.1, 1.75, 0).
        /// </summary>
        private static void UpdateViewAndGirdMap(GameObject view)
        {
            if (view == null || GridMap == null)
                return;

            var gridMap = GridMap.GetComponent<GridMap>();

            foreach (Transform child in view.transform)
            {
                var prop = child.GetComponent<Prop>();

                if (prop.OffsetFromPosition == true)
                    continue;

                if (prop.Bottom.x < 0 || prop.Bottom.y < 0 || gridMap.Cells.Width <= prop.Bottom.x || gridMap.Cells.Height <= prop.Bottom.y)
                    continue;

                Vector3 pos = gridMap.TransCellCenterToWorldCoord(prop.Bottom);
                pos.y -= 0.25f;
                child.localPosition = new Vector3(pos.x + prop.Offset.x, pos.y + prop.Offset.y, 0.0f);
            }
        }

        /// <summary>
        /// A child counts as a character only if its name is a known character with a spine model.
        /// For each one, its spine wrapper is created or refreshed, its cell position is written
        /// back into CharacterView.CharacterInfos and the default scale is forced. Wrappers whose
        /// transform has left the view are then cleaned up and removed.
        /// </summary>
        private static void UpdateCharacterView()
        {
            if (CharacterView == null || GridMap == null)
                return;

            var gridMap = GridMap.GetComponent<GridMap>();

            foreach (Transform child in CharacterView.transform)
            {
                // Character DB에 없는 캐릭터는 Pass
                if (!GameDB.CharacterTable.IdMap.ContainsKey(child.name))
                    continue;

                string spineCode = GameDB.CharacterTable.IdMap[child.name].Spine;

                // SpineCharacter DB에 없는 캐릭터는 Pass
                if (!SpineDB.Exist(spineCode))
                    continue;

                // Wrappers are matched by transform instance id, not by dictionary key.
                CompositeSpineCharacter spineCharacter = spineCharacters.Values.FirstOrDefault(x => x.Tr.GetInstanceID() == child.GetInstanceID());

                if (spineCharacter == null)
                {
                    // A second child with an already registered name is skipped, which keeps
                    // AddNewTownCharacter from throwing on a duplicate key.
                    if (spineCharacters.ContainsKey(child.name))
                        continue;

                    spineCharacter = new CompositeSpineCharacter();
                    spineCharacter.Setup(child, SpineSkeletonType.Animation);
                    spineCharacter.ApplyRow(SpineDB.GetRow(spineCode));
                    AddNewTownCharacter(child.name, spineCharacter);
                }
                else
                {
                    // The row is applied again on every update, not only when the wrapper is
                    // created.
                    spineCharacter.ApplyRow(SpineDB.GetRow(spineCode));
                }

                var characterView = CharacterView.GetComponent<CharacterView>();
                var characterInfoObj = characterView.CharacterInfos.Find(x => x.Name == child.name);

                if (characterInfoObj != null)
                {
                    // Stored in cell coordinates, converted from the child's local position.
                    characterInfoObj.Position = gridMap.TransWorldToCellCoord(child.localPosition);
                }
                
                child.localScale = TownCharacter.DEFAULT_LOCAL_SCALE;
            }

            // Removals are collected first because a Dictionary cannot be changed while it is
            // being enumerated.
            List<string> destroyList = new List<string>();

            foreach (var spine in spineCharacters)
            {
                bool isExists = false;

                foreach (Transform child in CharacterView.transform)
                {
                    if (child.GetInstanceID() == spine.Value.Tr.GetInstanceID())
                    {
                        isExists = true;
                        break;
                    }
                }

                if (isExists == false)
                {
                    destroyList.Add(spine.Key);
                }
            }

            foreach (string characterName in destroyList)
            {
                spineCharacters[characterName].Cleanup();
                spineCharacters.Remove(characterName);
            }
        }

        private static void UpdateMovableState()
        {
            if (GridMap == null)
                return;

            var gridMap = GridMap.GetComponent<GridMap>();
            gridMap.UpdateMovableState();
        }

        private static void InitializeMainCamera()
        {
            MainCamera.transform.position = Vector3.zero;
            MainCamera.transform.rotation = Quaternion.identity;
            MainCamera.GetComponent<Camera>().orthographicSize = INITIAL_CAMERA_SIZE;
        }

        private static void InitializeScreenBorder()
        {
            var rectTransform = ScreenBorder.GetComponent<RectTransform>();
            rectTransform.localPosition = Vector3.zero;
            rectTransform.sizeDelta = new Vector2(INITIAL_SCREEN_BORDER_WIDTH, INITIAL_SCREEN_BORDER_HEIGHT);
        }

        private static void InitializeGridMap()
        {
            GridMap.GetComponent<GridMap>().Initialize(PointI.Zero);
        }

        /// <summary>
        /// For the character view, wrappers are cleaned up and the dictionary is cleared before
        /// their objects are destroyed, so no entry is left pointing at a destroyed transform.
        /// </summary>
        private static void InitializeViewObject(GameObject viewObject)
        {
            // CompositeSpineCharacter 는 destroy 되기 전 cleanup 을 수행합니다.
            if (viewObject == CharacterView)
            {
                foreach (CompositeSpineCharacter spineCharacter in spineCharacters.Values)
                {
                    spineCharacter.Cleanup();
                }

                spineCharacters.Clear();
            }

            DestroyAllChildren(viewObject.transform);
        }

        private static void DestroyAllChildren(Transform parentTransform)
        {
            // Walks from the last child down because each destroy shifts the later indexes;
            // DestroyImmediate works in edit mode, where Destroy cannot be used.
            for (var i = parentTransform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(parentTransform.GetChild(i).gameObject);
        }

        /// <summary>
        /// Reads the same parts in the same order that ApplyTownWorld writes them.
        /// </summary>
        private static TownWorld ExtractTownWorld()
        {
            TownWorld townWorld = new TownWorld(atlases);
            townWorld.ExtractMainCameraInfo(MainCamera);
            townWorld.ExtractScreenBorderInfo(ScreenBorder);
            townWorld.ExtractGridMapInfo(GridMap.GetComponent<GridMap>());
            townWorld.ExtractTownSprite(FloorView, TownViewType.Floor);
            townWorld.ExtractTownSprite(UnderPropView, TownViewType.UnderProp);
            townWorld.ExtractTownSprite(PropView, TownViewType.Prop);
            townWorld.ExtractTownCharacter(CharacterView);
            return townWorld;
        }

        private static void ApplyTownWorld(TownWorld townWorld)
        {
            townWorld.ApplyMainCameraInfo(MainCamera);
            townWorld.ApplyScreenBorderInfo(ScreenBorder);
            townWorld.ApplyGridMapInfo(GridMap.GetComponent<GridMap>());
            townWorld.ApplyTownSprite(FloorView, TownViewType.Floor);
            townWorld.ApplyTownSprite(UnderPropView, TownViewType.UnderProp);
            townWorld.ApplyTownSprite(PropView, TownViewType.Prop);
            townWorld.ApplyTownCharacter(CharacterView);
            // Movable cells are recomputed once the loaded props and characters are in place.
            UpdateMovableState();
        }
    }
}
