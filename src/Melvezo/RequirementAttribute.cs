/*
 * Declares a marker attribute for fields and properties, with an optional Resident flag that
 * defaults to false.
 */
namespace Melvezo
{
	using System;

	using JetBrains.Annotations;

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign)]
	public class RequirementAttribute : Attribute
	{
		public bool Resident = false;
		public RequirementAttribute()
		{
		}
	}
}
