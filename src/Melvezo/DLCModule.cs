/*
 * Declares DLCModule's settings and its public query, message and request types, plus factory
 * methods that build load and probe requests for the platform bundle folder. Fields marked [Reply]
 * are the ones the module's request handlers fill in.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using BestHTTP;

namespace Melvezo
{
    public partial class DLCModule : Module
    {
        /// <summary>
        /// Marker file written into a DLC folder after all its content files download, and the file
        /// that stores the server timestamp of the cached List.txt.
        /// </summary>
        const string DOWNLOADED_FILENAME = "Download.done";
        const string LIST_TIMESTAMP_FILENAME = "ListTimestamp.txt";

        public string BaseFolder = "DLC";
        /// <summary>
        /// Each DLC lives in a folder named after it beneath this path, inside the app's persistent
        /// data folder.
        /// </summary>
        public string BasePath
        {
            get { return UnityPath.PlatformCombine(Application.persistentDataPath, BaseFolder); }
        }
        /// <summary>
        /// Holds DLCs that are loading or loaded, keyed by name; failed loads are removed.
        /// </summary>
        public Dictionary<string, LoadedDLC> DLCs = new Dictionary<string, LoadedDLC>();

        public override void OnRegistered() { }
        public override void OnUnregistering() { }


        //============================================================
        //  API
        //============================================================
        #region Message and Query

        public class IsLoadedQuery : QueryBase
        {
            public string DLCName;
            public LoadedDLC DLC;
        }

        /// <summary>
        /// Dispatched once per file and as bytes arrive. DownloadedSize counts all bytes of the DLC
        /// so far against TotalSize, and CurrentFileSequence starts at 1.
        /// </summary>
        public class DownloadProgress : MessageBase
        {
            public LoadedDLC DLC;
            public int CurrentFileSequence;
            public int TotalFileCount;
            public long DownloadedSize;
            public long TotalSize;
        }

        public class Loaded : MessageBase
        {
            public bool Success;
            public LoadedDLC DLC;
        }

        #endregion // Message and Query


        #region Request & Meta Helpers

        public class LoadRequest : SuccessRequestBase
        {
            public string DLCName;
            public string SourceWebPath;

            [Reply]
            public LoadedDLC DLC;
        }

        /// <summary>
        /// Also sets BundleModule.BasePath to DLC/ followed by the folder name used as DLCName, and
        /// returns null when no BundleModule is registered. For platform P, web path W and version
        /// v2, the source becomes W/P/v2; without a version it is W/P.
        /// </summary>
        public static LoadRequest MakeBundleLoadRequest(string webPath, string versionStr = null)
        {
            var bundleModule = GameSystem.FindModule<BundleModule>();
            if (bundleModule == null)
            {
                Debug.LogError($"{nameof(DLCModule)}.{nameof(MakeBundleLoadRequest)}(): No Bundle Module.");
                return null;
            }

            // DLC 폴더 이름과 BundleModule의 번들 경로를 설정한다.
            var platform = BundleModule.PlatformString();
            var folderName = $"Bundles-{platform}";
            bundleModule.BasePath = $"DLC/{folderName}";

            // DLC 로드 요청을 생성한다.
            var req = new LoadRequest();
            req.DLCName = folderName;
            req.SourceWebPath = UnityPath.WebCombine(webPath, platform);
            if (!versionStr.IsNullOrEmpty())
                req.SourceWebPath = UnityPath.WebCombine(req.SourceWebPath, versionStr);
            return req;
        }


        public class ProbeRequest : SuccessRequestBase
        {
            public string DLCName;
            public string SourceWebPath;

            [Reply]
            public long UpdatedFilesTotalSize;
            [Reply]
            public List<DLCMetaFile.ContentFile> UpdatedFiles;
            [Reply]
            public List<DLCMetaFile.ContentFile> UpToDateFiles;
        }

        public class RenewRequest : SuccessRequestBase
        {
            public ProbeRequest ProbeRequest;

            [Reply]
            public LoadedDLC DLC;
        }

        /// <summary>
        /// Uses the same folder name and platform source path as MakeBundleLoadRequest, but takes
        /// no version and leaves BundleModule unchanged.
        /// </summary>
        public static ProbeRequest MakeBundleProbeRequest(string webPath)
        {
            var platform = BundleModule.PlatformString();
            var folderName = $"Bundles-{platform}";

            var req = new ProbeRequest();
            req.DLCName = folderName;
            req.SourceWebPath = UnityPath.WebCombine(webPath, platform);
            return req;
        }

        /// <summary>
        /// With CheckHash false, verification only checks existence and size; true adds an MD5 read
        /// of each file whose size matches.
        /// </summary>
        public class VerifyRequest : SuccessRequestBase
        {
            public string DLCName;
            public bool CheckHash;

            [Reply]
            public List<DLCMetaFile.ContentFile> ValidFiles;
            [Reply]
            public List<DLCMetaFile.ContentFile> InvalidFiles;
        }

        #endregion // Request & Meta Helpers
    }
}
