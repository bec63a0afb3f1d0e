using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Serves assets and scenes grouped in named bundles, by call or by request. Initialize fills
    /// the bundle table and ends by dispatching Initialized.
    /// </summary>
    public abstract class BundleModule : Module
    {
        public class Initialized : MessageBase
        {
        }

        public class SettleBundleRequest : SuccessRequestBase
        {
            public string BundleName;
        }

        public class UnsettleBundleCall : MessageBase
        {
            public string BundleName;
        }

        public class LoadRequest : SuccessRequestBase
        {
            public string BundleName;
            public string AssetName;
            public System.Type Type;
            public bool IsAsync;

            [Reply]
            public Object Object;
        }

        public class LoadSceneRequest : SuccessRequestBase
        {
            public string BundleName;
            public string SceneName;
            public bool Additive;
        }

        public class InstantiateRequest : RequestBase
        {
            public string BundleName;
            public string AssetName;
        }

        public class ListAssetsRequest : SuccessRequestBase
        {
            public string BundleName;

            [Reply]
            public List<string> AssetNames;
        }

        public class ListScenesRequest : SuccessRequestBase
        {
            public string BundleName;

            [Reply]
            public List<string> ScenePaths;
        }

        /// <summary>
        /// Folder of the bundles, relative to the DLC base folder.
        /// </summary>
        public string BasePath { get; set; }

        public abstract bool IsInitialized { get; }
        public abstract bool IsEmulMode { get; }
        public abstract List<string> BundleNames { get; }
        public abstract List<string> Variants { get; }

        public abstract void Initialize();
        public abstract T LoadAsset<T>(string bundleName, string assetName) where T : Object;
        public abstract bool LoadScene(string bundleName, string sceneName, bool additive = false);
        public abstract string[] ListAssetNames(string bundleName);
        public abstract string[] ListScenePaths(string bundleName);
        public abstract bool SettleBundleAsync(string bundleName);
        public abstract bool UnsettleBundle(string bundleName);
        public abstract bool IsBundleOnMemory(string bundleName);
        public abstract string DumpString();

        /// <summary>
        /// The bundle module of this build, EmulBundleModule, which serves bundles from Resources.
        /// </summary>
        public static BundleModule Create()
        {
            return new EmulBundleModule();
        }

        /// <summary>
        /// The platform's name in bundle folder names, e.g. "Android", "iOS".
        /// </summary>
        public static string PlatformString()
        {
            var kind = UnityPlatform.Kind;
            return kind == PlatformKind.IOS ? "iOS" : kind.ToString();
        }
    }
}
