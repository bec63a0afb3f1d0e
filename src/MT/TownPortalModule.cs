/*
 * Builds the portal indicators each time a town load completes. Every active prop with a
 * ConnectedMap gets one pooled indicator, stored in a map from the indicator's transform to its
 * prop. Update moves each indicator to its prop's screen position through the 2D camera every
 * frame. A PortalIndicatorClicked message carrying an indicator's transform loads that prop's map
 * in the current region. Indicators go back to the pool on the next load or when the module is
 * unregistered.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Portals: a prop with a ConnectedMap gets an indicator arrow on the town canvas, kept over the
    /// prop; tapping it loads that map of the current region.
    /// </summary>
    public class TownPortalModule : Module
    {
        /// <summary>
        /// The names must match the arrow children of the indicator prefab, because the arrow is
        /// chosen by comparing names.
        /// </summary>
        public enum IndicatorType
        {
            LeftUp,
            RightUp,
            LeftDown,
            RightDown,
        }

        public class PortalIndicatorClicked : MessageBase
        {
            public Transform Tr;
        }

        private const string INDICATOR_PREFAB = "Town/PortalIndicator";
        private const string INDICATOR_PARENT = "UIRoot/TownCanvas/TownPanel";

        [Injection] private TownModule townModule;

        [SceneObject("2DRoot/PropView")] private GameObject propView;
        [SceneObject("2DRoot/Camera")] private Camera camera2D;

        /// <summary>
        /// Maps each indicator to its prop. Its keys are the only valid click targets.
        /// </summary>
        private readonly Dictionary<Transform, Prop> indicators = new Dictionary<Transform, Prop>();

        public override void Update()
        {
            foreach (var pair in indicators)
            {
                // A prop that has been destroyed leaves its indicator at its last position.
                if (pair.Value == null) continue;
                pair.Key.position = camera2D.WorldToScreenPoint(pair.Value.transform.position);
            }
        }

        public override void OnUnregistering()
        {
            ClearIndicators();
        }

        public List<Transform> GetIndicatorList()
        {
            return new List<Transform>(indicators.Keys);
        }

        [Handler]
        private void Handler(TownModule.LoadCompleted msg)
        {
            ClearIndicators();
            foreach (Transform child in propView.transform)
            {
                var prop = child.GetComponent<Prop>();
                // Props hidden at load time get no indicator. Indicators are only rebuilt on the
                // next load.
                if (prop == null || prop.ConnectedMap.IsNullOrEmpty() || !child.gameObject.activeInHierarchy) continue;

                var indicator = PrefabPool.Spawn(INDICATOR_PREFAB, INDICATOR_PARENT, "PortalIndicator_" + child.name).transform;
                foreach (Transform look in indicator)
                {
                    if (look.name != "Arrow") continue;
                    // Only the child named after the prop's IndicatorType stays active. For
                    // example, with LeftDown only the child named "LeftDown" is shown.
                    foreach (Transform arrow in look) arrow.gameObject.SetActive(arrow.name == prop.IndicatorType.ToString());
                }
                indicators.Add(indicator, prop);
            }
            // Places the new indicators once, so they don't sit at the prefab position until the
            // next frame.
            Update();
        }

        [Handler]
        private void Handler(PortalIndicatorClicked msg)
        {
            // A transform that is not among the current indicators is ignored.
            if (!indicators.TryGetValue(msg.Tr, out var prop)) return;
            townModule.LoadScene(townModule.GetCurrentRegionId(), prop.ConnectedMap);
        }

        private void ClearIndicators()
        {
            foreach (var indicator in indicators.Keys) PrefabPool.Despawn(indicator.gameObject);
            // Cleared after despawning so that stale transforms can't match a later click.
            indicators.Clear();
        }
    }
}
