/*
 * Keeps static persistence state: a shared key generator seeded by Initialize, and an
 * IsInitialized flag that only the private Cleanup clears. Terminate polls that flag, yielding the
 * thread, and stops waiting after three seconds of real time.
 */
using System.Threading;
using UnityEngine;

namespace Melvezo
{
    public class PersistenceSystem
    {
        public static IdKeyGenerator KeyGen = new IdKeyGenerator(0);
        public static bool IsInitialized { get; private set; }

        public class TerminateCall : MessageBase {}
        
        public class Setting
        {
            public long KeySeed;
        }

        public static bool Initialize(Setting setting)
        {
            // A second Initialize returns false and leaves the existing seed untouched.
            if (IsInitialized)
                return false;

            KeyGen.SetSeed(setting.KeySeed);

            IsInitialized = true;
            return true;
        }

        public static bool RequestTerminate()
        {
            if (!IsInitialized)
                return false;

            return true;
        }

        public static void Terminate()
        {
            if( !RequestTerminate() )
                return;

            float begin = TimeEx.RealtimeSinceStartup;

            // Spins with Thread.Sleep(0) instead of blocking, so the loop ends early only if
            // Cleanup clears IsInitialized while it runs.
            while (IsInitialized)
            {
                float now = TimeEx.RealtimeSinceStartup;

                if (now - begin > 3f)
                    break;
 
                Thread.Sleep(0);
            }
        }

        private static void Cleanup()
        {
            IsInitialized = false;
        }
    }
}
