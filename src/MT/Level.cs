/*
 * Compares the synced stage number with a level: equality counts as reached, not cleared.
 */
using NPA;
using UnityEngine;

namespace MT
{
	public static class Level
	{
		public static bool IsCleared(int level)
		{
			return SyncResources.StageNumber > level;
		}

		public static bool IsReached(int level)
		{
			return SyncResources.StageNumber >= level;
		}
	}
}
