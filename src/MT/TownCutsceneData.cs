using System;
using System.Collections.Generic;
using MT.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A cutscene script: Resources "Town/Cutscene/&lt;file&gt;", a JSON object whose "Actions" are
    /// the steps in order, each named by "Type" (an ActionType) with the fields of its class.
    /// </summary>
    public class TownCutsceneData
    {
        public const string FOLDER = "Town/Cutscene/";

        private readonly List<TownCutsceneAction> actions = new List<TownCutsceneAction>();

        /// <summary>
        /// False (with an error logged) for a missing file or a step that cannot be read.
        /// </summary>
        public bool LoadFromName(string file)
        {
            actions.Clear();
            var asset = Resources.Load<TextAsset>(FOLDER + file);
            if (asset == null)
            {
                Debug.LogError("Cutscene not found: " + file);
                return false;
            }

            try
            {
                actions.AddRange(ReadActions((JArray)JObject.Parse(asset.text)["Actions"]));
                return true;
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is InvalidCastException || ex is NullReferenceException)
            {
                Debug.LogError("Cutscene " + file + " can't be read: " + ex.Message);
                actions.Clear();
                return false;
            }
        }

        public List<TownCutsceneAction> GetActionList()
        {
            return actions;
        }

        public static List<TownCutsceneAction> ReadActions(JArray items)
        {
            var list = new List<TownCutsceneAction>();
            foreach (JObject item in items) list.Add(ReadAction(item));
            return list;
        }

        private static TownCutsceneAction ReadAction(JObject item)
        {
            var type = (TownCutsceneAction.ActionType)Enum.Parse(typeof(TownCutsceneAction.ActionType), (string)item["Type"]);
            var classType = typeof(TownCutsceneAction).Assembly.GetType("MT.TownCutscene" + type + "Action");
            if (type != TownCutsceneAction.ActionType.Reward)
            {
                return (TownCutsceneAction)item.ToObject(classType);
            }

            var reader = item["RewardInfo"].CreateReader();
            reader.Read();
            RewardInfo.Deserialize(reader, out var rewardInfo);
            return new TownCutsceneRewardAction { RewardInfo = rewardInfo };
        }
    }
}
