/*
 * Adds two developer commands under Melvezo that log the group manager's dump and the requirement
 * manager's dump.
 */
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Dev commands of the framework itself.
    /// </summary>
    public class BuiltInDevCommandModule : Module
    {
        [DevCommand("Melvezo", "Dump Groups")]
        void DumpGroups()
        {
            Debug.Log(GameSystem.GroupManager.Dump(true));
        }

        [DevCommand("Melvezo", "Dump Requirements")]
        void DumpRequirements()
        {
            Debug.Log(GameSystem.RequirementManager.Dump());
        }
    }
}
