/*
 * Holds a town map in the form that TownStorage saves and loads. Each Apply method pushes the
 * stored values onto scene objects and components. Each Extract method reads them back, replacing
 * what was stored. Sprites are built through TownSprite.CreateObject, and they all share the atlas
 * dictionary given to the constructor, so an atlas loads once. Characters are built differently in
 * the game and in the editor, depending on whether a region id is passed.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.U2D;

namespace MT
{
    /// <summary>
    /// A town map as saved by the town editor and built in the game: the camera, the screen border,
    /// the grid, the sprites of the three layers (with their prop data) and the characters.
    /// </summary>
    public class TownWorld
    {
        /// <summary>
        /// Prefix for both the atlas asset and each sprite's path.
        /// </summary>
        public const string ATLAS_FOLDER = "Town/Atlas/";

        public class CameraInfo
        {
            public Vector3 Position;
            /// <summary>
            /// Field initializers act as defaults when the JSON leaves a value out.
            /// </summary>
            public float Size = TownEditorManager.INITIAL_CAMERA_SIZE;
        }

        public class ScreenBorderInfo
        {
            public Vector3 Position;
            public Vector2 Size = new Vector2(TownEditorManager.INITIAL_SCREEN_BORDER_WIDTH, TownEditorManager.INITIAL_SCREEN_BORDER_HEIGHT);
        }

        public class GridMapInfo
        {
            public PointI Size;
            /// <summary>
            /// The default cell is twice as wide as it is tall.
            /// </summary>
            public Vector2 CellSize = new Vector2(1f, 0.5f);
            public Vector3 Origin;
        }

        /// <summary>
        /// A sprite of a layer and its prop data; a zero ColliderSize means it can't be tapped.
        /// </summary>
        public class TownSprite : TownObject
        {
            public string Atlas;
            public bool IsActive = true;
            public PointI Size;
            public PointI Bottom;
            public Vector2 Offset;
            public bool OffsetFromPosition;
            public bool IsMovable;
            public int AncillaryOrder;
            public string ConnectedMap;
            public TownPortalModule.IndicatorType IndicatorType;
            public Vector2 ColliderSize;
            public Vector2 ColliderOffset;

            /// <summary>
            /// Not saved. ApplyTownSprite assigns it before CreateObject, which needs it whenever
            /// Atlas is set.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore] public Dictionary<string, SpriteAtlas> Atlases;

            public override object CreateObject(GameObject parent)
            {
                var go = new GameObject(Name);
                go.transform.SetParent(parent.transform);
                ApplyTransform(go);

                // For example, Atlas "a" loads the atlas "Town/Atlas/a" once into the shared
                // dictionary. The sprite itself is loaded separately from "Town/Atlas/a/" plus
                // ResourceName.
                if (!Atlas.IsNullOrEmpty() && !Atlases.ContainsKey(Atlas)) Atlases.Add(Atlas, Resources.Load<SpriteAtlas>(ATLAS_FOLDER + Atlas));
                go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(ATLAS_FOLDER + Atlas + "/" + ResourceName);

                var prop = go.AddComponent<Prop>();
                prop.Size = Size;
                prop.Bottom = Bottom;
                prop.Offset = Offset;
                prop.OffsetFromPosition = OffsetFromPosition;
                prop.IsMovable = IsMovable;
                prop.AncillaryOrder = AncillaryOrder;
                prop.ConnectedMap = ConnectedMap;
                prop.IndicatorType = IndicatorType;

                // No collider is added for a zero size. ExtractData writes zero when there is no
                // collider, so the two round-trip.
                if (ColliderSize != Vector2.zero)
                {
                    var collider = go.AddComponent<BoxCollider2D>();
                    collider.size = ColliderSize;
                    collider.offset = ColliderOffset;
                }
                // The object is deactivated only after its components are set up.
                go.SetActive(IsActive);
                return go;
            }

            public override void ExtractData(GameObject gameObject)
            {
                Name = gameObject.name;
                // Uses the object's own active flag, not its active state in the hierarchy.
                IsActive = gameObject.activeSelf;
                ExtractTransform(gameObject);
                var prop = gameObject.GetComponent<Prop>();
                // Without a Prop, the prop fields keep their values, which are the defaults when
                // the sprite is new.
                if (prop != null)
                {
                    Size = prop.Size;
                    Bottom = prop.Bottom;
                    Offset = prop.Offset;
                    OffsetFromPosition = prop.OffsetFromPosition;
                    IsMovable = prop.IsMovable;
                    AncillaryOrder = prop.AncillaryOrder;
                    ConnectedMap = prop.ConnectedMap;
                    IndicatorType = prop.IndicatorType;
                }
                var collider = gameObject.GetComponent<BoxCollider2D>();
                ColliderSize = collider != null ? collider.size : Vector2.zero;
                ColliderOffset = collider != null ? collider.offset : Vector2.zero;
            }
        }

        /// <summary>
        /// Shared by every sprite this world builds, and passed to each one in ApplyTownSprite.
        /// </summary>
        private readonly Dictionary<string, SpriteAtlas> atlases;

        public CameraInfo MainCamera = new CameraInfo();
        public ScreenBorderInfo ScreenBorder = new ScreenBorderInfo();
        public GridMapInfo Grid = new GridMapInfo();
        public List<TownSprite> Floors = new List<TownSprite>();
        public List<TownSprite> UnderProps = new List<TownSprite>();
        public List<TownSprite> Props = new List<TownSprite>();
        public List<TownCharacter> CharacterList = new List<TownCharacter>();

        public TownWorld(Dictionary<string, SpriteAtlas> atlases)
        {
            this.atlases = atlases;
        }

        public void ApplyMainCameraInfo(GameObject camera)
        {
            camera.transform.position = MainCamera.Position;
            camera.GetComponent<Camera>().orthographicSize = MainCamera.Size;
        }

        public void ExtractMainCameraInfo(GameObject camera)
        {
            MainCamera.Position = camera.transform.position;
            MainCamera.Size = camera.GetComponent<Camera>().orthographicSize;
        }

        public void ApplyScreenBorderInfo(GameObject screenBorder)
        {
            var rectTr = screenBorder.GetComponent<RectTransform>();
            rectTr.localPosition = ScreenBorder.Position;
            rectTr.sizeDelta = ScreenBorder.Size;
        }

        public void ExtractScreenBorderInfo(GameObject screenBorder)
        {
            var rectTr = screenBorder.GetComponent<RectTransform>();
            ScreenBorder.Position = rectTr.localPosition;
            ScreenBorder.Size = rectTr.sizeDelta;
        }

        public void ApplyGridMapInfo(GridMap gridMap)
        {
            gridMap.CellSize = Grid.CellSize;
            gridMap.Origin = Grid.Origin;
            // Cell size and origin are set before Initialize sizes the grid.
            gridMap.Initialize(Grid.Size);
        }

        public void ExtractGridMapInfo(GridMap gridMap)
        {
            Grid.Size = gridMap.Cells.Size;
            Grid.CellSize = gridMap.CellSize;
            Grid.Origin = gridMap.Origin;
        }

        /// <summary>
        /// Builds the layer's sprites under view and places the active ones on the grid.
        /// </summary>
        public List<Transform> ApplyTownSprite(GameObject view, TownViewType viewType, string regionId = null, string map = null)
        {
            var created = new List<Transform>();
            foreach (var sprite in GetSprites(viewType))
            {
                sprite.Atlases = atlases;
                var go = (GameObject)sprite.CreateObject(view);
                // Inactive sprites are built but kept off the grid, matching how the prop action
                // hides a prop.
                if (go.activeSelf) GridMap.AddSpriteGridInfo(viewType, go.GetComponent<Prop>());
                // The result includes inactive sprites, in the layer's list order.
                created.Add(go.transform);
            }
            return created;
        }

        public void ExtractTownSprite(GameObject view, TownViewType viewType)
        {
            var sprites = GetSprites(viewType);
            // Replaces the whole layer. The saved order follows the child order under view.
            sprites.Clear();
            foreach (Transform child in view.transform)
            {
                var sprite = new TownSprite();
                sprite.ExtractData(child.gameObject);
                sprites.Add(sprite);
            }
        }

        /// <summary>
        /// Builds the characters under view. In the game (with a region) only the main characters
        /// and those unlocked in the region come, and they join the character view; in the editor
        /// all come and join the editor.
        /// </summary>
        public void ApplyTownCharacter(GameObject view, string regionId = null)
        {
            // The character view module is looked up only in the game, when a region id is given.
            var characterViewModule = regionId == null ? null : GameSystem.FindModule<CharacterViewModule>();
            foreach (var townCharacter in CharacterList)
            {
                if (regionId != null && !IsUnlocked(regionId, townCharacter.Name)) continue;

                var composite = (CompositeSpineCharacter)townCharacter.CreateObject(view);
                // With a region but no module found, the characters are built but not registered
                // anywhere.
                if (characterViewModule != null) characterViewModule.CreateCharacter(townCharacter.Name, composite);
                else if (regionId == null) TownEditorManager.AddNewTownCharacter(townCharacter.Name, composite);
            }
        }

        public void ExtractTownCharacter(GameObject view)
        {
            CharacterList.Clear();
            foreach (Transform child in view.transform)
            {
                var townCharacter = new TownCharacter();
                // Prefers the editor's spine character of that name. Otherwise the data is read
                // from the plain game object.
                var composite = TownEditorManager.FindSpineCharacter(child.name);
                if (composite != null) townCharacter.ExtractData(composite);
                else townCharacter.ExtractData(child.gameObject);
                CharacterList.Add(townCharacter);
            }
        }

        private List<TownSprite> GetSprites(TownViewType viewType)
        {
            // Any view type other than Floor or UnderProp maps to Props.
            return viewType == TownViewType.Floor ? Floors : viewType == TownViewType.UnderProp ? UnderProps : Props;
        }

        private static bool IsUnlocked(string regionId, string characterId)
        {
            if (CharacterViewModule.MAIN_CHARACTER_LIST.Contains(characterId)) return true;
            // A region with no unlock entry unlocks no one, apart from the main characters above.
            return StoryStorage.CharacterUnlockInfos.TryGetValue(regionId, out var unlocked) && unlocked.Contains(characterId);
        }
    }
}
