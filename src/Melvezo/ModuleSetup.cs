/*
 * Registers the module named in the inspector with GameSystem when the object wakes and
 * unregisters it when the object is destroyed; an empty name skips both.
 */
using UnityEngine;

namespace Melvezo
{
	[AddComponentMenu("SUF/View/ModuleSetup")]
	public class ModuleSetup : MonoBehaviour
	{
		public string ModuleName;

		void Awake()
		{
			if (ModuleName.IsNullOrEmpty())
			{
				return;
			}

			if (!GameSystem.IsInitialized)
			{
				Debug.LogError("ModuleSetup.Awake(): GameSystem not initialized.");
				return;
			}

			GameSystem.DynamicRegisterModule(ModuleName);
		}

		void OnDestroy()
		{
			if (ModuleName.IsNullOrEmpty())
			{
				return;
			}

			GameSystem.DynamicUnregisterModule(ModuleName);
		}
	}
}
