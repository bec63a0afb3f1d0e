using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// One layer of config: a list of key/value pairs, read by ConfigVariables.Load.
    /// </summary>
    public class ConfigVariableAsset : ScriptableObject
    {
        [System.Serializable]
        public class Variable
        {
            public string Key;
            public string Value;
        }

        public List<Variable> Variables = new List<Variable>();
    }
}
