using System;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Runs the dev command on this method when Key is pressed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class KeyBindAttribute : Attribute
    {
        public KeyCode Key { get; private set; }

        public KeyBindAttribute(KeyCode key)
        {
            Key = key;
        }
    }
}
