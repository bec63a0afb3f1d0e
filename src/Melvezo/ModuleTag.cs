/*
 * Walks a transform hierarchy recursively, registering each tagged module parent first and
 * unregistering children before parents, so teardown runs in the reverse order of setup.
 */
using UnityEngine;

namespace Melvezo
{
	[AddComponentMenu("SUF/View/ModuleTag")]
	public class ModuleTag : MonoBehaviour
	{
		public string ModuleName;

		public static void Register(Transform tr)
		{
			var moduleTag = tr.GetComponent<ModuleTag>();
			if (moduleTag != null && !moduleTag.ModuleName.IsNullOrEmpty())
			{
				GameSystem.DynamicRegisterModule(moduleTag.ModuleName);
			}

			for (int i = 0; i < tr.childCount; ++i)
			{
				Register(tr.GetChild(i));
			}
		}

		public static void Unregister(Transform tr)
		{
			// Children are unregistered first, so modules lower in the hierarchy are released
			// before their ancestors.
			for (int i = 0; i < tr.childCount; ++i)
			{
				Unregister(tr.GetChild(i));
			}

			var moduleTag = tr.GetComponent<ModuleTag>();
			if (moduleTag != null && !moduleTag.ModuleName.IsNullOrEmpty())
			{
				GameSystem.DynamicUnregisterModule(moduleTag.ModuleName);
			}
		}
	}
}
