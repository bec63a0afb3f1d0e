/*
 * Emulates asset bundles from plain project folders. Each subdirectory of Resources/Bundles is a
 * bundle, and its files are indexed once by Initialize into BundleInfo records. Assets are then
 * served through Resources.Load, using the stored extension-less Resources path. Scene files are
 * indexed and can be listed, but every scene load is refused. The request handlers mirror the
 * direct methods through the same lookup helpers. Settle, unsettle and in-memory checks have
 * nothing to do in this mode and report success.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Melvezo
{
	public class EmulBundleModule : BundleModule
	{
		#region [Nested Classes Defines]
		class AssetInfo
		{
			/// <summary>
			/// Path is the Resources.Load path without extension, while Filename keeps the
			/// extension, so lookups must pass names such as "icon.png".
			/// </summary>
			public string Path;
			public string Filename;
			public string Ext;
		}

		class SceneInfo
		{
			/// <summary>
			/// Unlike AssetInfo.Path, this is the full file path on disk; the loadable path is
			/// AssetPathWithoutExt, and Filename here has no extension.
			/// </summary>
			public string Path;
			public string Filename;
			public string AssetPathWithoutExt;
		}

		class BundleInfo
		{
			public string Name;
			public string Path;
			public List<string> Dependencies = new List<string>();
			public List<string> DirectDependencies = new List<string>();
			public List<AssetInfo> AssetInfos = new List<AssetInfo>();
			public List<SceneInfo> SceneInfos = new List<SceneInfo>();
		}
		#endregion

		bool isInitialized = false;

		List<string> bundleNames = new List<string>();
		List<string> variants = new List<string>();

		/// <summary>
		/// Keyed by bundle folder name; it is filled by Initialize and emptied by UnloadAll.
		/// </summary>
		Dictionary<string, BundleInfo> bundleInfos = new Dictionary<string, BundleInfo>();

		#region [BundleModule Override Implementations]
		override public bool IsInitialized { get { return this.isInitialized; } }
		override public bool IsEmulMode { get { return true; } }
		override public List<string> BundleNames { get { return this.bundleNames; } }
		override public List<string> Variants { get { return this.variants; } }
		#region [IModule Implementations]
		override public void OnRegistered()
		{
		}
	
		override public void Update()
		{
		}

		override public void OnUnregistering()
		{
			UnloadAll();
		}
		#endregion
		#region [Initialization / Load / Unload / Settle/Uncache]
		/// <summary>
		/// Each folder under Resources/Bundles stands for a bundle of the files in it.
		/// </summary>
		override public void Initialize()
		{
			var root = UnityPath.ProjectToFullPath("Resources/Bundles");
			// A missing root yields no bundles, but the module is still marked initialized and
			// Initialized is still sent.
			foreach (var dir in System.IO.Directory.Exists(root) ? System.IO.Directory.GetDirectories(root) : new string[0])
			{
				var info = new BundleInfo { Name = System.IO.Path.GetFileName(dir), Path = dir };
				// Files in nested folders are included; every file whose extension is not unity
				// becomes an asset, whatever its type.
				foreach (var file in System.IO.Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories))
				{
					var ext = System.IO.Path.GetExtension(file).TrimStart('.');
					// For root/ui/icons/a.png, the relative path is "ui/icons/a.png", giving
					// "Bundles/ui/icons/a.png". Cutting the three extension characters leaves
					// "Bundles/ui/icons/a.", and TrimEnd removes the dot, giving
					// "Bundles/ui/icons/a".
					var resPath = "Bundles/" + System.IO.Path.GetRelativePath(root, file).Replace('\\', '/');
					resPath = resPath.Substring(0, resPath.Length - ext.Length).TrimEnd('.');
					if (ext == "unity") info.SceneInfos.Add(new SceneInfo { Path = file, Filename = System.IO.Path.GetFileNameWithoutExtension(file), AssetPathWithoutExt = resPath });
					else info.AssetInfos.Add(new AssetInfo { Path = resPath, Filename = System.IO.Path.GetFileName(file), Ext = ext });
				}
				// Re-running Initialize overwrites an entry with the same name, and AddIfNotExist
				// keeps the name list free of duplicates.
				bundleInfos[info.Name] = info;
				bundleNames.AddIfNotExist(info.Name);
			}
			isInitialized = true;
			// Sent only after both tables are complete, so listeners can query bundles right away.
			new Initialized().Dispatch();
		}

		override public T LoadAsset<T>(string bundleName, string assetName)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(bundleName);
			// An unknown bundle or asset name gives null without logging. The type argument does
			// not affect which file is chosen.
			var path = bundleInfo == null ? null : SelectProperAssetPath(bundleInfo, assetName, typeof(T));
			return path == null ? null : Resources.Load<T>(path);
		}

		override public bool LoadScene(string bundleName, string sceneName, bool additive = false)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(bundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.LoadScene(): No such bundle: " + bundleName);
				return false;
			}

			var scenePathWithoutExt = SelectProperScenePath(bundleInfo, sceneName);
			if (scenePathWithoutExt == null)
			{
				Debug.LogError("BundleModule.LoadScene(): No such scene: " + sceneName);
				return false;
			}

			// After both names are validated, this mode still refuses the load, so the method
			// returns false in every case.
			Debug.LogError("EmulBundleModule.LoadScene(): SceneLoad can't be supported in EmulBundle.");
				
			return false;
		}

		override public string[] ListAssetNames(string bundleName)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(bundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.ListAssetNames(): No such bundle: " + bundleName);
				return null;
			}

			return bundleInfo.AssetInfos.Select(a => a.Filename).ToArray();
		}

		override public string[] ListScenePaths(string bundleName)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(bundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.ListScenePaths(): No such bundle: " + bundleName);
				return null;
			}

			return bundleInfo.SceneInfos.Select(s => s.Filename).ToArray();
		}
		/// <summary>
		/// Assets come straight from Resources, so there is nothing to settle, unsettle or keep in
		/// memory; these return true for any name, even an unknown one.
		/// </summary>
		override public bool SettleBundleAsync(string bundleName)
		{
			return true;
		}
		override public bool UnsettleBundle(string bundleName)
		{
			return true;
		}
		override public bool IsBundleOnMemory(string bundleName)
		{
			return true;
		}
		/// <summary>
		/// One bundle name per line, in dictionary enumeration order.
		/// </summary>
		override public string DumpString()
		{
			var sb = new System.Text.StringBuilder();

			foreach (var kv in bundleInfos)
			{
				BundleInfo bundleInfo = kv.Value;
				sb.AppendFormat("{0}\n", bundleInfo.Name);
			}

			return sb.ToString();
		}
		#endregion
		#endregion
		
		#region [Message Handlers]
		/// <summary>
		/// Request handlers are coroutines. Each one replies before finishing, and yield break ends
		/// it early after a false reply for an unknown bundle.
		/// </summary>
		[RequestHandler]
		private IEnumerator Handler(BundleModule.SettleBundleRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.Handler_SettleBundleRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}

			req.ReplyResult(true);
		}

		[Handler]
		private void Handler(UnsettleBundleCall msg)
		{
		}

		[RequestHandler]
		private IEnumerator Handler(LoadRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.Handler_LoadRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}


			// Loading as UObject accepts any file found by name; the reply reports success only
			// when Resources.Load produced an object.
			req.Object = LoadAsset<UObject>(req.BundleName, req.AssetName);
			req.ReplyResult(req.Object != null);
		}
		
		[RequestHandler]
		private IEnumerator Handler(LoadSceneRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.Handler_LoadSceneRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}

			var scenePathWithoutExt = SelectProperScenePath(bundleInfo, req.SceneName);
			if (scenePathWithoutExt == null)
			{
				Debug.LogError("BundleModule.Handler_LoadSceneRequest(): No such scene: " + req.SceneName);
			}
			else
			{
				Debug.LogError("EmulBundleModule.Handler_LoadSceneRequest(): SceneLoad can't be supported in EmulBundle.");
			}
				
			// Both branches only log, so the request always fails.
			req.ReplyResult(false);
		}
		
		[RequestHandler]
		private IEnumerator Handler(InstantiateRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.Handler_InstantiateRequest(): No such Bundle: " + req.BundleName);
				// Replies without loading or creating anything, for known and unknown bundles
				// alike.
				req.Reply();
				yield break;
			}

			req.Reply();
		}
		
		[RequestHandler]
		IEnumerator RequestHandler(ListAssetsRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.RequestHandler_ListAssetsRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			
			req.AssetNames = bundleInfo.AssetInfos.Select(a => a.Filename).ToList();
			req.ReplyResult(true);
		}
		
		[RequestHandler]
		IEnumerator Handler(ListScenesRequest req)
		{
			BundleInfo bundleInfo = this.bundleInfos.GetOrDefault(req.BundleName);
			if (bundleInfo == null)
			{
				Debug.LogError("BundleModule.Handler_ListScenesRequest(): No such Bundle: " + req.BundleName);
				req.ReplyResult(false);
				yield break;
			}
			
			// These are full disk paths, whereas ListScenePaths returns bare scene names. ToList
			// does not return null, so a known bundle always replies true.
			req.ScenePaths = bundleInfo.SceneInfos.Select(s => s.Path).ToList();
			req.ReplyResult(req.ScenePaths != null);
		}
		#endregion

		#region [Internal Methods]
		/// <summary>
		/// Runs when the module is unregistering; afterwards every lookup misses until Initialize
		/// runs again.
		/// </summary>
		void UnloadAll()
		{
			bundleInfos.Clear();
			isInitialized = false;
		}

		/// <summary>
		/// Linear search on the extension-less name. When scene files in different subfolders share
		/// a name, the first in enumeration order wins.
		/// </summary>
		string SelectProperScenePath(BundleInfo info, string sceneName)
		{
			foreach (var sceneInfo in info.SceneInfos)
			{
				if (sceneInfo.Filename == sceneName) return sceneInfo.AssetPathWithoutExt;
			}

			return null;
		}

		/// <summary>
		/// Matching is by file name with extension alone, and the first match in enumeration order
		/// wins.
		/// </summary>
		string SelectProperAssetPath(BundleInfo info, string assetName, System.Type type)
		{
			foreach (var assetInfo in info.AssetInfos)
			{
				if (assetInfo.Filename == assetName)
				{
					return assetInfo.Path;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true when the extension belongs to the listed set for the type's category.
		/// Texture and AudioClip checks include subclasses, but TextAsset must match exactly; any
		/// other type returns false.
		/// </summary>
		bool IsProperExt(System.Type type, string ext)
		{
			if (type.IsSubclassOfInclusive(typeof(Texture)))
			{
				switch (ext)
				{
					case "png":
					case "jpg":
					case "gif":
					case "dds":
						return true;
				}
			}
			else if (type == typeof(TextAsset))
			{
				switch (ext)
				{
					case "txt":
					case "html":
					case "htm":
					case "bytes":
					case "json":
					case "csv":
					case "yaml":
					case "fnt":
						return true;
				}
			}
			else if (type.IsSubclassOfInclusive(typeof(AudioClip)))
			{
				switch (ext)
				{
					case "mp3":
					case "ogg":
					case "wav":
					case "pcm":
						return true;
				}
			}

			return false;
		}
		#endregion
	}
}
