/*
 * Changes a scene object's visibility and keeps the grid and the town's prop history in step with
 * it. This lets the change still apply when a skip passes over the character steps.
 */
using System.Collections;
using Melvezo;
using MT.Common;

namespace MT
{
    /// <summary>
    /// Shows or hides a prop after Delay seconds; the change is kept in the prop history.
    /// </summary>
    public class TownCutscenePropAction : TownCutsceneAction
    {
        public string PropName;
        public TownViewType ViewType = TownViewType.Prop;
        public bool IsActive;
        public float Delay;

        public override ActionType Type => ActionType.Prop;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            // A Delay of zero or less applies the change at once. Otherwise the wait counts game
            // seconds.
            if (Delay > 0f) yield return WaitFor.GameSeconds(Delay);
            var tr = cutscene.TownModule.FindObjectFromScene(ViewType, PropName);
            // When no object has that name, the step ends without writing history.
            if (tr == null) yield break;
            tr.gameObject.SetActive(IsActive);
            var prop = tr.GetComponent<Prop>();
            if (prop != null)
            {
                // Grid info follows visibility, so hidden props leave the grid.
                if (IsActive) GridMap.AddSpriteGridInfo(ViewType, prop);
                else GridMap.RemoveSpriteGridInfo(ViewType, prop);
            }
            cutscene.TownModule.AddOrUpdatePropChangeHistory(new PropChangeData { PropName = PropName, ViewType = ViewType, IsActive = IsActive, Delay = Delay });
        }
    }
}
