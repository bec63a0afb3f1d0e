using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// String settings built up in layers; a later Add or Load overwrites an earlier value. An
    /// absent key reads as null.
    /// </summary>
    public class ConfigVariables
    {
        Dictionary<string, string> variables = new Dictionary<string, string>();

        public string this[string key]
        {
            get
            {
                string value;
                return variables.TryGetValue(key, out value) ? value : null;
            }
            set { variables[key] = value; }
        }

        public string Get(string key)
        {
            return this[key];
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return StringConv.ToBool(this[key], defaultValue);
        }

        public void Add(string key, string value)
        {
            variables[key] = value;
        }

        /// <summary>
        /// A null asset, as Resources.Load gives for a missing file, adds nothing.
        /// </summary>
        public void Load(ConfigVariableAsset asset)
        {
            if (asset == null || asset.Variables == null) return;
            foreach (var v in asset.Variables)
            {
                if (!string.IsNullOrEmpty(v.Key)) Add(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Values fixed by the build, from the text asset Config/BuildInfo ("Key=Value, ..."), when
        /// there is one.
        /// </summary>
        public void LoadBuildInfoVariables()
        {
            var text = Resources.Load<TextAsset>("Config/BuildInfo");
            if (text == null) return;
            foreach (var kv in new KeyValueLine(text.text).KeyValues) Add(kv.Key, kv.Value);
        }

        /// <summary>
        /// Keys of the form "Group.Field" set the dev variable of that name.
        /// </summary>
        public void ApplyToDevVariable()
        {
            foreach (var kv in variables)
            {
                if (Watcher.HasVariable(kv.Key)) Watcher.EditVariable(kv.Key, kv.Value);
            }
        }

        public void Clear()
        {
            variables.Clear();
        }
    }
}
