using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Town interactions of TownInteractionTable: Resources "Town/Interaction/&lt;id&gt;" holds
    /// "Variants", each a list of cutscene "Actions"; one variant, chosen at random, is played with
    /// the characters in their interaction state. An interaction reserved by a stage's end plays
    /// when the town has loaded.
    /// </summary>
    public class TownInteraction : Module
    {
        public const string FOLDER = "Town/Interaction/";

        public static string ReservedInteraction;

        [Injection] private TownCutscene townCutscene;
        [Injection] private CharacterViewModule characterViewModule;

        private Chore chore;

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
        }

        /// <summary>
        /// False when the interaction is unknown, can't be read, or one is already playing.
        /// </summary>
        public bool PlayRandom(string id)
        {
            if (chore != null && chore.IsExecuting) return false;
            if (!GameDB.TownInteractionTable.IdMap.ContainsKey(id))
            {
                Debug.LogWarning("Unknown town interaction: " + id);
                return false;
            }

            var asset = Resources.Load<TextAsset>(FOLDER + id);
            if (asset == null)
            {
                Debug.LogWarning("Town interaction has no script: " + id);
                return false;
            }

            List<TownCutsceneAction> actions;
            try
            {
                var variants = (JArray)JObject.Parse(asset.text)["Variants"];
                actions = TownCutsceneData.ReadActions((JArray)variants[UnityEngine.Random.Range(0, variants.Count)]["Actions"]);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is InvalidCastException || ex is NullReferenceException)
            {
                Debug.LogError("Town interaction " + id + " can't be read: " + ex.Message);
                return false;
            }

            chore = Chore.Execute(PlayImpl(actions));
            return true;
        }

        [Handler]
        private void Handler(TownModule.LoadCompleted msg)
        {
            var id = ReservedInteraction;
            ReservedInteraction = null;
            if (!id.IsNullOrEmpty()) PlayRandom(id);
        }

        private IEnumerator PlayImpl(List<TownCutsceneAction> actions)
        {
            characterViewModule.SetCharactersState(Character.State.TownInteraction);
            foreach (var action in actions)
            {
                yield return Chore.Execute(action.Play(townCutscene));
            }
            characterViewModule.SetCharactersState(Character.State.Idle);
        }
    }
}
