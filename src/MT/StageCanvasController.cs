/*
 * Keeps the stage HUD in step with the stage. On stage entry it writes the moves left and fills
 * the two goal slots in the order EntitySystem lists the Objective entities. After that,
 * move-count and goal messages update those slots. A goal's slot is found again by its position in
 * that same enumeration, so the order has to stay the same between entry and later messages. The
 * item panel is set up and cleaned up together with the module's registration.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The stage HUD on UIRoot/StageCanvas: the moves left and a slot per goal with its count,
    /// checked when the goal is done.
    /// </summary>
    public class StageCanvasController : Module
    {
        [SceneObject("UIRoot/StageCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/StageCanvas/TurnText")]
        private Text turnText;
        [SceneObject("UIRoot/StageCanvas/Objectives/Objective0")]
        private ObjectiveItem objective0;
        [SceneObject("UIRoot/StageCanvas/Objectives/Objective1")]
        private ObjectiveItem objective1;

        private readonly ItemPanel itemPanel = new ItemPanel();

        public override void OnRegistered()
        {
            canvasTr.SetActive(true);
            objective0.SetActive(false);
            objective1.SetActive(false);
            itemPanel.Setup();
        }

        public override void OnUnregistering()
        {
            itemPanel.Cleanup();
            canvasTr.SetActive(false);
        }

        [Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            // Moves left never go below 0: MaxActionCount 20 with ActionCount 23 shows 0, not -3.
            turnText.text = Mathf.Max(msg.MaxActionCount - msg.ActionCount, 0).ToString();
        }

        [Handler]
        private void Handler(StageEnterDirect.StageEnterBegin msg)
        {
            var stage = EntitySystem.Get<Stage>();
            if (stage != null)
                turnText.text = stage.RemainActionCount.ToString();
            int index = 0;
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                // GetItem returns null from the third goal on, which ends the loop, so only the
                // first two goals get a slot.
                var item = GetItem(index++);
                if (item == null)
                    break;
                item.SetActive(true);
                item.Sprite.sprite = Objective.GetSprite(objective.Info);
                Refresh(item, objective);
            }
        }

        [Handler]
        private void Handler(Objective.Changed msg)
        {
            var item = Find(msg.Objective);
            if (item != null)
                Refresh(item, msg.Objective);
        }

        [Handler]
        private void Handler(Objective.Completed msg)
        {
            var item = Find(msg.Objective);
            if (item != null)
                Refresh(item, msg.Objective);
        }

        private ObjectiveItem GetItem(int index)
        {
            return index == 0 ? objective0 : index == 1 ? objective1 : null;
        }

        private ObjectiveItem Find(Objective target)
        {
            int index = 0;
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                // The index matches the slot handed out at stage entry only while the enumeration
                // lists the goals in the same order.
                if (objective == target)
                    return GetItem(index);
                index++;
            }
            return null;
        }

        private static void Refresh(ObjectiveItem item, Objective objective)
        {
            // A completed goal hides its count and shows the check instead, so both are set on
            // every refresh.
            item.CountText.text = objective.GetPieceCount().ToString();
            item.CountText.SetActive(!objective.IsCompleted);
            item.Check.SetActive(objective.IsCompleted);
        }
    }
}
