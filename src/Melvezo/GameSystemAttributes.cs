/*
 * Attributes mark fields or properties to be filled with the asset at Path; AssetInstanceAttribute
 * is the same with Instancing set to true. MeansImplicitUse keeps JetBrains analysis from flagging
 * them unassigned.
 */
using System;
using JetBrains.Annotations;


namespace Melvezo
{
	//
	// AssetBundleに格納されているアセットをフィールドに非同期に入力するための属性
	//
	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Property )]
	[MeansImplicitUse( ImplicitUseKindFlags.Assign )]
	public class AssetAttribute : Attribute
	{
		public string	Path;
		public bool		Instancing;

		public AssetAttribute( string path ) {
			this.Path = path;
		}
    }

	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Property )]
	[MeansImplicitUse( ImplicitUseKindFlags.Assign )]
	public class AssetInstanceAttribute : AssetAttribute
	{
		public AssetInstanceAttribute( string path ) : base( path ) {
			Instancing = true;
		}
	}

}
