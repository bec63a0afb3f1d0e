/*
 * Names two built-in object groups, defines both in the given manager, then orders EDITOR_SERVICE
 * relative to SYSTEM with SetBottomOf.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Melvezo
{
    public class BuiltinModuleGroup
    {
        public const string SYSTEM             = "SUF.System";
        public const string EDITOR_SERVICE     = "SUF.EditorService";
        
        public static void Initialize(ObjectGroupManager groupManager)
        {
            groupManager.DefineGroup(SYSTEM);
            groupManager.DefineGroup(EDITOR_SERVICE);

			// Both groups are defined above before this call refers to them.
			groupManager.SetBottomOf(SYSTEM, EDITOR_SERVICE);
        }
    }
}
