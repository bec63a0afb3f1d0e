using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Dispatches KeyDowned, with the key as filter, when a registered key goes down.
    /// </summary>
    public class InputModule : Module
    {
        public class KeyDowned : MessageBase
        {
            public KeyCode Key;
        }

        private readonly List<KeyCode> keys = new List<KeyCode>();

        public void RegisterKey(KeyCode key)
        {
            if (!keys.Contains(key))
                keys.Add(key);
        }

        public override void Update()
        {
            foreach (KeyCode key in keys)
            {
                if (Input.GetKeyDown(key))
                    new KeyDowned { Key = key }.Dispatch(key);
            }
        }
    }
}
