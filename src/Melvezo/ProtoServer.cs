/*
 * Initializes persistence with a default Setting, so KeySeed is 0.
 */
using UnityEngine;

namespace Melvezo
{
    public class ProtoServer
    {
        public static void InitializePersistencySystem()
        {
            var setting = new PersistenceSystem.Setting();
            PersistenceSystem.Initialize(setting);
        }
    }
}
