// Stands in for the Unity engine: UnityEngine.AndroidJavaObject (no Java here; SystemClock answers from this machine).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        /// <summary>android.os.SystemClock's elapsedRealtime/uptimeMillis give this machine's uptime in ms; anything else the default.</summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.os.SystemClock" && typeof(T) == typeof(long))
                return (T)(object)Environment.TickCount64;
            return default;
        }

        public void Dispose()
        {
        }
    }
}
