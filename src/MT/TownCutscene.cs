/*
 * Runs a cutscene's scripted actions one after another as a coroutine and hands back a ChoreSignal
 * for it. Each action gets this module so it can reach TownModule and CharacterViewModule. Before
 * each step the module records which character and action type are running, so the skip handler
 * can cancel that exact action and the loop can pass over later character actions. isFirst and
 * isLast bracket a run of cutscenes: only the first resets the skip and hides the menus, and only
 * the last restores them and clears isPlaying.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Plays the story cutscenes of TownCutsceneTable in the town. While one plays, a foreground
    /// covers the town: a tap on it is ForegroundClicked (it ends a speech or a looping animation),
    /// and its skip button, where the cutscene may be skipped, cancels the characters' remaining
    /// moves, animations and speeches; the other steps still take effect.
    /// </summary>
    public class TownCutscene : Module
    {
        public class ForegroundClicked : MessageBase { }

        /// <summary>
        /// Carries the character and action type that were running when skip was pressed, so a
        /// listener can stop only that action.
        /// </summary>
        public class CharacterActionCanceled : MessageBase
        {
            public string CharacterId;
            public TownCutsceneAction.ActionType ActionType;
        }

        [Injection] private TownModule townModule;
        [Injection] private CharacterViewModule characterViewModule;

        [SceneObject("UIRoot/TownCanvas/CutsceneForeground")] private GameObject foreground;
        /// <summary>
        /// Stays true from the first cutscene of a run through the last one. Only isLast or
        /// unregistering clears it.
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Reset only when isFirst is set, so one skip holds for every later cutscene in the same
        /// run.
        /// </summary>
        private bool isSkipped;
        /// <summary>
        /// Written before each action and null for actions that name no character. A skip pressed
        /// during such an action dispatches no cancel.
        /// </summary>
        private string currentCharacterId;
        private TownCutsceneAction.ActionType currentActionType;

        public TownModule TownModule => townModule;
        public CharacterViewModule CharacterViewModule => characterViewModule;

        public override void OnRegistered()
        {
            // Kept hidden until PlayImpl shows it.
            foreground.SetActive(false);
        }

        public override void OnUnregistering()
        {
            foreground.SetActive(false);
            // Clears the flag even when a cutscene is cut off mid-run, so the foreground handlers
            // stop reacting.
            isPlaying = false;
        }

        public bool IsOnPlaying()
        {
            return isPlaying;
        }

        /// <summary>
        /// Null when the cutscene is unknown or its script can't be read. isFirst and isLast open and
        /// close a run of cutscenes played one after another; onPlayed is called when this one ends.
        /// </summary>
        public ChoreSignal Play(string cutsceneId, bool isFirst, bool isLast = true, bool skippable = true, bool hideMenus = true, Action onPlayed = null)
        {
            if (!GameDB.TownCutsceneTable.Contains(cutsceneId))
            {
                Debug.LogError("Unknown cutscene: " + cutsceneId);
                return null;
            }

            var data = new TownCutsceneData();
            // A load failure returns null without logging here, unlike the unknown-id case above.
            if (!data.LoadFromName(GameDB.TownCutsceneTable[cutsceneId].File))
            {
                return null;
            }

            // The coroutine starts here and the returned signal completes when it does.
            return WaitFor.Chore(Chore.Execute(PlayImpl(data, isFirst, isLast, skippable, hideMenus, onPlayed)));
        }

        public Character FindOrCreateCharacter(string characterId)
        {
            var character = characterViewModule.FindCharacter(characterId);
            if (character != null) return character;

            var townCharacter = new TownCharacter { Name = characterId, Rotation = Quaternion.identity, Scale = TownCharacter.DEFAULT_LOCAL_SCALE };
            var composite = (CompositeSpineCharacter)townCharacter.CreateObject(characterViewModule.GetViewObject());
            return characterViewModule.CreateCharacter(characterId, composite);
        }

        private IEnumerator PlayImpl(TownCutsceneData data, bool isFirst, bool isLast, bool skippable, bool hideMenus, Action onPlayed)
        {
            isPlaying = true;
            if (isFirst)
            {
                isSkipped = false;
                if (hideMenus)
                {
                    // The same ToString() tag is used at the end of the run to restore all menus.
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None, ChangeEnable = true }.Dispatch();
                }
                characterViewModule.SetCharactersState(Character.State.PlayCutscene);
            }
            // Runs for every cutscene in a run, so the skip button reflects skippable and is not
            // shown again once skipped.
            ShowForeground(skippable);

            foreach (var action in data.GetActionList())
            {
                currentCharacterId = CharacterIdOf(action);
                currentActionType = action.Type;
                // After a skip, only the move, animation and speech steps are passed over. For
                // example, a prop step still runs because its character id is null, and spawns
                // always run, so the scene ends in its final state.
                if (isSkipped && currentCharacterId != null && action.Type != TownCutsceneAction.ActionType.Spawn) continue;
                // Each action finishes before the next one starts, so the script order is the
                // playback order.
                yield return Chore.Execute(action.Play(this));
            }
            // Cleared so a skip pressed after the last step dispatches no cancel.
            currentCharacterId = null;

            // Called for every cutscene, before the isLast teardown.
            onPlayed?.Invoke();

            // When not last, the foreground, character state and hidden menus are kept for the
            // next cutscene in the run.
            if (isLast)
            {
                foreground.SetActive(false);
                characterViewModule.SetCharactersState(Character.State.Idle);
                if (hideMenus)
                {
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();
                }
                isPlaying = false;
            }
        }

        [Handler("TownCanvas/CutsceneForeground")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (isPlaying) new ForegroundClicked().Dispatch();
        }

        [Handler("TownCanvas/CutsceneForeground/SkipButton")]
        private void HandlerSkip(InputAssistant.Clicked msg)
        {
            // A second press, or a press outside a cutscene, does nothing.
            if (!isPlaying || isSkipped) return;
            isSkipped = true;
            msg.GameObject.SetActive(false);
            if (currentCharacterId != null)
            {
                // Stops only the action in progress. The loop in PlayImpl filters the remaining
                // ones.
                new CharacterActionCanceled { CharacterId = currentCharacterId, ActionType = currentActionType }.Dispatch();
            }
        }

        private void ShowForeground(bool skippable)
        {
            foreground.SetActive(true);
            // Moving it to the last sibling draws it over the other canvas elements, so it catches
            // taps.
            foreground.transform.SetAsLastSibling();
            var skip = foreground.transform.Find("SkipButton");
            // A foreground without a SkipButton child is allowed.
            if (skip != null) skip.gameObject.SetActive(skippable && !isSkipped);
        }

        private static string CharacterIdOf(TownCutsceneAction action)
        {
            // Only these three action kinds carry a character id. Every other kind maps to null.
            if (action is TownCutsceneMoveAction move) return move.CharacterId;
            if (action is TownCutsceneAnimationAction anim) return anim.CharacterId;
            if (action is TownCutsceneSpeechAction speech) return speech.CharacterId;
            return null;
        }
    }
}
