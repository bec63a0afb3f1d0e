using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The stage camera ("2DRoot/Camera"): sized to a scene, set on a cell position or scrolled to a scene.
    /// </summary>
    public class StageCameraController : ResettableEntity
    {
        public class MoveCompleted : MessageBase
        {
        }

        [SceneObject("2DRoot/Camera")]
        Camera camera;
        [Managed]
        Chore moveChore;

        public Camera Camera { get { return camera; } }
        public Vector2 CellPos { get; private set; }

        float sizeBefore;

        /// <summary>
        /// Zooms the camera so that one scene of the board (SCENE_WIDTH by SCENE_HEIGHT cells) is
        /// wholly on screen; the size it had is given back at cleanup.
        /// </summary>
        protected override bool OnSetup()
        {
            sizeBefore = camera.orthographicSize;
            camera.orthographicSize = Mathf.Max(Coordinates.SCENE_HEIGHT * Coordinates.CELL_SIZE,
                Coordinates.SCENE_WIDTH * Coordinates.CELL_SIZE / camera.aspect) / 2f;
            return true;
        }

        protected override void OnCleanup()
        {
            camera.orthographicSize = sizeBefore;
        }

        public void Set(Vector2 cellPos)
        {
            CellPos = cellPos;
            var pos = Coordinates.CellToWorld(new Vector3(cellPos.x, cellPos.y));
            camera.transform.localPosition = new Vector3(pos.x, pos.y, camera.transform.localPosition.z);
        }

        public void Move(PointI origin, Vector2 offset, float time)
        {
            Smart.Cleanup(ref moveChore);
            moveChore = Chore.Execute(MoveChore(origin.ToVector2() + offset, time));
        }

        IEnumerator MoveChore(Vector2 to, float time)
        {
            var from = CellPos;
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                Set(Vector2.Lerp(from, to, t / time));
                yield return WaitFor.Update();
            }
            Set(to);
            new MoveCompleted().Dispatch();
        }
    }
}
