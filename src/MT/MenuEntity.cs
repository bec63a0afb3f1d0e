/*
 * Keeps per-tag votes in dictionaries and forced-tag sets, and recomputes visibility or the
 * enabled state after every vote. A visibility change either jumps straight to Show or Hide,
 * placing the button at rest, or sends the FSM into Showing or Hiding. Those coroutines play the
 * subclass animations and then settle in Show or Hide, and entering either of those dispatches
 * Showed or Hidden. Setup places the button at its hidden rest before the FSM starts in Hide.
 * Cleanup drops all votes, so the next setup starts with none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A town menu button. Callers vote on its visibility and on its button under tags: it is
    /// visible when every tag says so and CheckVisibleCondition agrees, or when any tag forces it;
    /// enabled likewise. An FSM plays the show and hide animations; Showed and Hidden go out with
    /// the MenuType as filter. Showing activates the button, as StatusEntity's does, so one put
    /// away while shown (GameSettingMenu.SetActiveDirectly) comes back with the next show.
    /// </summary>
    public abstract class MenuEntity : ResettableEntity
    {
        public enum State
        {
            Hide,
            Hiding,
            Showing,
            Show,
        }

        public class Showed : MessageBase { }
        public class Hidden : MessageBase { }
        public class Selected : MessageBase
        {
            public MenuType MenuType;
        }

        public abstract RectTransform RectTr { get; protected set; }
        public abstract Button Button { get; protected set; }
        public abstract MenuType MenuType { get; }

        /// <summary>
        /// Takes the tags' verdict and gives the final one.
        /// </summary>
        public Func<bool, bool> CheckVisibleCondition;

        public bool IsVisible { get; protected set; }
        public State CurrentState { get { return Fsm.CurrentState; } }

        protected FSM<State> Fsm = new FSM<State>();
        protected Selected SelectedMsg = new Selected();

        private readonly Dictionary<string, bool> visibleTags = new Dictionary<string, bool>();
        private readonly HashSet<string> forcedVisibleTags = new HashSet<string>();
        private readonly Dictionary<string, bool> enableTags = new Dictionary<string, bool>();
        private readonly HashSet<string> forcedEnableTags = new HashSet<string>();
        private readonly Showed showedMsg = new Showed();
        private readonly Hidden hiddenMsg = new Hidden();

        protected override bool OnSetup()
        {
            // The Selected message is built once with this menu's type and reused on every
            // dispatch.
            SelectedMsg.MenuType = MenuType;
            IsVisible = false;
            Hide();
            Fsm.Setup(this, State.Hide);
            return true;
        }

        protected override void OnCleanup()
        {
            Fsm.Cleanup(false);
            visibleTags.Clear();
            forcedVisibleTags.Clear();
            enableTags.Clear();
            forcedEnableTags.Clear();
        }

        public override void Update()
        {
            Fsm.Update();
        }

        public State GetCurrentState()
        {
            return Fsm.CurrentState;
        }

        public void PrintCurrentState()
        {
            Debug.LogFormat("{0}: {1}, visible {2}", MenuType, Fsm.CurrentState, IsVisible);
        }

        public void SetVisible(string tag, bool visible, bool forced = false, bool isInstant = false)
        {
            visibleTags[tag] = visible;
            // A later non-forced vote under the same tag removes the force.
            if (forced)
                forcedVisibleTags.Add(tag);
            else
                forcedVisibleTags.Remove(tag);
            RefreshVisible(isInstant);
        }

        public void SetEnable(string tag, bool enable, bool forced)
        {
            enableTags[tag] = enable;
            if (forced)
                forcedEnableTags.Add(tag);
            else
                forcedEnableTags.Remove(tag);
            RefreshEnable();
        }

        /// <summary>
        /// Whether the visibility changed.
        /// </summary>
        public bool RefreshVisible(bool instant)
        {
            // No tags, or only true votes, give true; one false vote gives false. The condition
            // may then override that, and any forced tag makes the result true even when its own
            // vote is false. With votes {a: true, b: false} the result is false, or true if b was
            // set forced.
            bool value = !visibleTags.ContainsValue(false);
            if (CheckVisibleCondition != null)
                value = CheckVisibleCondition(value);
            if (0 < forcedVisibleTags.Count)
                value = true;

            bool changed = IsVisible != value;
            IsVisible = value;
            // The instant path skips the animation and only acts when the FSM is not already in
            // the target rest state; from Showing, for example, it jumps straight to Show.
            if (instant)
            {
                var state = value ? State.Show : State.Hide;
                if (Fsm.CurrentState != state)
                {
                    if (value)
                    {
                        // Activating before Show brings back a button that was put away while
                        // shown.
                        RectTr.SetActive(true);
                        Show();
                    }
                    else
                        Hide();
                    Fsm.SwitchTo(state);
                }
            }
            else if (value && (Fsm.CurrentState == State.Hide || Fsm.CurrentState == State.Hiding))
            {
                // A hiding button reverses into Showing and a showing one into Hiding; a button
                // already at, or heading to, the right state is left alone.
                Fsm.SwitchTo(State.Showing);
            }
            else if (!value && (Fsm.CurrentState == State.Show || Fsm.CurrentState == State.Showing))
            {
                Fsm.SwitchTo(State.Hiding);
            }
            // Subclasses hear only real changes, not repeated equal results.
            if (changed)
                OnRefreshVisible();
            return changed;
        }

        public void RefreshEnable()
        {
            // Enabled unless some tag votes false, and always enabled while any tag is forced.
            Button.enabled = !enableTags.ContainsValue(false) || 0 < forcedEnableTags.Count;
            OnRefreshEnable();
        }

        protected virtual void OnRefreshVisible() { }
        protected virtual void OnRefreshEnable() { }

        /// <summary>
        /// Puts the button where it rests when shown or hidden, at once.
        /// </summary>
        protected abstract void Show();
        protected abstract void Hide();
        protected abstract IEnumerator ShowAnimation();
        protected abstract IEnumerator HideAnimation();

        [FSM] private IEnumerator Showing(Updating e)
        {
            // Activated first, so a button deactivated elsewhere is seen again as it animates in.
            RectTr.SetActive(true);
            yield return ShowAnimation();
            Fsm.SwitchTo(State.Show);
        }

        [FSM] private IEnumerator Hiding(Updating e)
        {
            // Hiding does not deactivate the object.
            yield return HideAnimation();
            Fsm.SwitchTo(State.Hide);
        }

        [FSM] private void Show(BeginState e)
        {
            // Dispatched with MenuType, so handlers can filter by menu.
            showedMsg.Dispatch(MenuType);
        }

        [FSM] private void Hide(BeginState e)
        {
            hiddenMsg.Dispatch(MenuType);
        }
    }
}
