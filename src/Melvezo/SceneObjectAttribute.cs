/*
 * Marks a field or property with a scene path, keeping the raw string and its separator-split
 * tokens with empty tokens dropped; a null or empty path leaves PathTokens null, and a first token
 * of "." makes the path local.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;


namespace Melvezo
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class SceneObjectAttribute : Attribute
	{
		public string Path;
		public string[] PathTokens;

		public bool IsLocalPath { get { return (! this.PathTokens.IsNullOrEmpty()) && (this.PathTokens[0] == "."); } }

		public SceneObjectAttribute(string path)
		{
			this.Path = path;

			// Unspecified.
			if (path.IsNullOrEmpty())
				return;

			const StringSplitOptions none = StringSplitOptions.RemoveEmptyEntries;
			this.PathTokens = path.Split(Separator.SLASH_SEPARATOR, none);
		}
	}
}
