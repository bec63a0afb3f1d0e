/*
 * Declares attributes that describe a prefab to instantiate into a field or property: its name,
 * optional parent path, instance name, and flags for pooling and setup.
 */
namespace Melvezo
{
	using System;

	using JetBrains.Annotations;

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class PrefabAttribute : Attribute
	{
		public string   PrefabName;
		public string   ParentPath;
		public string   InstanceName;
		public bool     UsePool;
		public string   ChildPath;
		public bool		RegisterDispatcher;
		public bool		DoNotInitializeTransform;

		public PrefabAttribute(string prefabName, string parentPath = null, string instanceName = null)
		{
			PrefabName      = prefabName;
			ParentPath      = parentPath;
			InstanceName    = instanceName;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class PrefabPoolAttribute : PrefabAttribute
	{
		/// <summary>
		/// Differs from PrefabAttribute only in setting UsePool to true.
		/// </summary>
		public PrefabPoolAttribute(string prefabName, string parentPath = null, string instanceName = null)
			:
			base(prefabName, parentPath, instanceName)
		{
			UsePool = true;
		}
	}
}
