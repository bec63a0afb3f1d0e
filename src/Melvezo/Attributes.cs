/*
 * Declares attributes that tag fields and properties with lookup data: a parent path and name for
 * a scene object, injection options, or a bare marker. MeansImplicitUse tells JetBrains code
 * analysis that the tagged members are used or assigned implicitly, so it does not report them as
 * unused.
 */
namespace Melvezo
{
	using System;

	using UnityEngine;
	using JetBrains.Annotations;

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse]
	public class GameObjectAttribute : Attribute
	{
		public string			ParentPath;
		public string[]			ParentPathTokens;
		public string			Name;

		public GameObjectAttribute(string parentPath, string name)
		{
			ParentPath = parentPath;
			Name = name;
			// ParentPathTokens is filled only when the path passes the emptiness check; otherwise
			// it keeps its default null, so readers must test it before indexing. The split drops
			// empty entries, so repeated or trailing separators add no blank tokens.
			if (!ParentPath.IsNullOrEmpty())
			{
				ParentPathTokens = ParentPath.Split(Separator.SLASH_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class InjectionAttribute : Attribute
	{
		public object   Name;
		public bool     CanBeNull;
		public string	TypeName;
		public bool		PostInject;

		public InjectionAttribute(){}
		public InjectionAttribute(object name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class PostInjectionAttribute : InjectionAttribute
	{
		/// <summary>
		/// Identical to InjectionAttribute except that PostInject is preset to true.
		/// </summary>
		public PostInjectionAttribute()
		{
			PostInject = true;
		}
		public PostInjectionAttribute(object name)
		{
			PostInject = true;
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Access)]

	public class ManagedAttribute : Attribute
	{
		public ManagedAttribute()
		{}
	}
}
