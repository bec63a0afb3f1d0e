/*
 * Bulb tile that cannot be destroyed and lights up once one of its wire paths is fully connected.
 * On deploy it asks Wire for every path from its cell. Each Wire.WireTurnedOn message on one of
 * those paths makes it check that path. The first connected path switches the bulb on, dispatches
 * TurnedOn and runs a short timed sequence of sound, effects and sprite swap. Cleanup empties the
 * stored paths and removes the light.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class BulbTile : Tile, IResettableEntity
    {
        [PrefabPool("Stage/BulbTile", null, null, ChildPath = "Sprite/On")]
        private Transform onSprite;
        [PrefabPool("Stage/BulbTile", null, null, ChildPath = "Sprite/Off")]
        private Transform offSprite;
        [Injection]
        private Wire wire;

        private bool bulbOn;
        private FXPlayer light;
        private TurnedOn turnedOn = new TurnedOn();
        /// <summary>
        /// Filled by Wire.FindPath through a ref argument and reused across spawns, so OnCleanup
        /// clears both the inner lists and the outer list.
        /// </summary>
        private List<List<PointI>> wirePaths = new List<List<PointI>>();

		private BulbTileLight bulbTileLight = new BulbTileLight();

        [PrefabPool("Stage/BulbTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }

        public bool Setup()
        {
            BeginSetup();

            OnSetup();

            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.A);
            SetMoveType(MoveType.A);
            isInvincible = true;
            SetTapSound("BulbTap");

            // Only a MultiSpriteTileView is reset to normal; any other view is left as it is.
            var view = View as MultiSpriteTileView;
            if (view)
            {
                view.ApplyNormal();
            }

            bulbOn = false;
            UpdateSprite();

            Animator = EntityPool<TileAnimator>.Spawn(this);

            Fsm.Setup(this, Tile.State.Unplaced);

            return EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            Fsm.Cleanup(false);

            EntityPool<TileAnimator>.Despawn(ref Animator);

            foreach (var path in wirePaths)
            {
                path.Clear();
            }

            wirePaths.Clear();

            if (light != null)
            {
                light.Despawn();
                light = null;
            }

			bulbTileLight.Cleanup();
        }

        [Handler]
        void Handler(Wire.WireTurnedOn msg)
        {
            // bulbOn is set before the sequence runs, so later messages are ignored even while the
            // light is still coming on.
            if (bulbOn)
                return;

            foreach (var path in wirePaths)
            {
                if (path.Contains(msg.Cell))
                {
                    if (wire.CheckWireSetConnected(path))
                    {
                        bulbOn = true;
                        // The sprites change inside TurnOn after its delays, not here.
                        Chore.Execute(TurnOn);
                        turnedOn.Cell = Cell;
                        turnedOn.Dispatch();
                        break;
                    }
                }
            }
        }

        public static BulbTile Spawn()
        {
            return EntityPool<BulbTile>.Spawn();
        }

        public static void Despawn(BulbTile tile)
        {
            EntityPool<BulbTile>.Despawn(tile);
        }

        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is BulbTile;
        }

        public override bool Deploy(PointI cell)
        {
            if (!base.Deploy(cell))
            {
                return false;
            }

            // Paths depend on Cell, so they are found only after base.Deploy has placed the tile.
            UpdatePaths();
            return true;
        }

        private void UpdateSprite()
        {
            onSprite.SetActive(bulbOn);
            offSprite.SetActive(!bulbOn);
        }

        private IEnumerator TurnOn()
        {
            // 0.3 s pass before the sound and burst effect, then 0.4 s more before the sprites
            // swap, 0.7 s after the connection in all.
            yield return WaitFor.GameSeconds(0.3f);
            SoundModule.PlaySound("BulbActive");
            FXPlayer.PlayOneShot("FX/Prefab/Fx_bulb_active_01", Coordinates.CellToWorld(Cell), duration: 3f, offsetZ: 0f, scale: 1.3f);
            yield return WaitFor.GameSeconds(0.4f);
            onSprite.SetActive(true);
            offSprite.SetActive(false);

            if (!Scouter.IsActive())
            {
                light = FXPlayer.Spawn("FX/Prefab/Fx_bulb_light_01", Coordinates.CellToWorld(Cell));
                light.SetScale(1.3f);
                light.Run();
            }

			bulbTileLight.Setup(new BulbTileLight.Option {
				Position = Cell.ToVector2(),
				Color = new Color(1, 0.75f, 0.2f, 1),
				Range = new RangeI(1, 5)
			});
        }

        private void UpdatePaths()
        {
            wire.FindPath(Cell, ref wirePaths);
            // An empty result is logged as an error; with no stored paths, no wire message can
            // turn the bulb on.
            if (wirePaths.Count == 0)
            {
                Debug.LogError("배터리로 이어지는 경로가 하나도 없습니다!");
            }
        }

        public class TurnedOn : MessageBase
        {
            public PointI Cell;
        }
    }
}
