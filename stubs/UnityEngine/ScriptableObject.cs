// Stands in for the Unity engine: UnityEngine.ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            World.Send(so, "Awake");
            World.Send(so, "OnEnable");
            return so;
        }
    }
}
