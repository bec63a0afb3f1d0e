using System.Collections.Generic;
using Melvezo;
using Spine.Unity;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Keeps the Spine skeleton data of the character bodies, read once from Resources
    /// "Character/Spine/&lt;name&gt;" and shared by every character of that body.
    /// </summary>
    public class SpineModule : Module
    {
        public const string FOLDER = "Character/Spine/";

        private static readonly Dictionary<string, SkeletonDataAsset> assets = new Dictionary<string, SkeletonDataAsset>();

        public override void OnUnregistering()
        {
            assets.Clear();
        }

        /// <summary>
        /// Null (with an error logged) when there is no such skeleton.
        /// </summary>
        public static SkeletonDataAsset GetSkeletonDataAsset(string name)
        {
            if (assets.TryGetValue(name, out var asset)) return asset;

            var json = Resources.Load<TextAsset>(FOLDER + name);
            if (json == null)
            {
                Debug.LogError("Spine skeleton not found: " + name);
                return null;
            }
            asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.name = name;
            asset.skeletonJSON = json;
            asset.scale = 1f;
            assets.Add(name, asset);
            return asset;
        }
    }
}
