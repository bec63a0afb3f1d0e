/*
 * Map prop component holding grid size, bottom, offset and ordering data. It can find the
 * active-prop interaction row matching this object's name in the town interaction table, and plays
 * a short squash bounce on its transform. The bounce runs in one managed chore; restarting it
 * cancels the running bounce and restores the saved scale first.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    public class Prop : UnityComponent
    {
        public PointI Size             = PointI.Zero;
        public PointI Bottom           = PointI.Zero;
        public Vector2 Offset          = Vector2.zero;
        [HideInInspector]
        public bool OffsetFromPosition = false;
        public bool IsMovable          = false;

        public int AncillaryOrder = 0;
        public string ConnectedMap = null;

        public TownPortalModule.IndicatorType IndicatorType;

        public const float BOUNCE_SCALE_FACTOR = 0.98f;
        public const float BOUNCE_DOWN_DURATION = 0.1f;
        public const float BOUNCE_UP_DURATION = 0.15f;
        [Managed]
        private Chore chore;
        private Vector3 originalScale;

        public static string ParsePropNameFromInteractionId(string interactionId)
        {
            // Needs at least three '|' fields and returns the last: a|b|c gives c, while a|b gives
            // empty.
            var split = interactionId.Split('|');
            if (split.Length < 3)
                return string.Empty;

            return split[split.Length - 1];
        }

        public string FindActivePropInteractionId(string regionId, string map)
        {
            if (regionId.IsNullOrEmpty())
                return string.Empty;

            // An empty map means the region's first map. Rows with no map also match when that
            // main map is asked for.
            var mainMap = GameDB.RegionTable[regionId].Maps[0];
            map = !map.IsNullOrEmpty() ? map : mainMap;
            var row = GameDB.TownInteractionTable.Rows.Find(x =>
                x.RegionId == regionId && (x.Map == map || map == mainMap && x.Map.IsNullOrEmpty()) && x.PropName == gameObject.name &&
                x.InteractionType == InteractionType.ActiveProp);

            // Returns the first matching row's id, or empty.
            return row != null ? row.Id : string.Empty;
        }

        public void PlayBounceAnimation()
        {
            if (chore != null && chore.IsExecuting)
            {
                chore.Cancel();
                // Restoring the scale saved by the cancelled run stops repeated taps from
                // shrinking the prop step by step.
                gameObject.transform.localScale = originalScale;
            }

            chore = Chore.Execute(PlayBounceAnimationImpl);
        }

        private IEnumerator PlayBounceAnimationImpl()
        {
            // Shrinks to 98% of the saved scale over 0.1 s, then returns to it over 0.15 s.
            originalScale = this.gameObject.transform.localScale;
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.CircOut,
                Tr = this.gameObject.transform,
                ScaleFrom = this.gameObject.transform.localScale,
                ScaleTo = this.gameObject.transform.localScale * BOUNCE_SCALE_FACTOR,
                Duration = BOUNCE_DOWN_DURATION,
            });

            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.CircIn,
                Tr = this.gameObject.transform,
                ScaleFrom = this.gameObject.transform.localScale,
                ScaleTo = originalScale,
                Duration = BOUNCE_UP_DURATION,
            });
        }
    }
}
