/*
 * Runs the startup loading sequence as a module. On registration it hides the canvases under
 * UIRoot, then starts one coroutine that loads DLC, initializes bundles, opens the connection,
 * loads the DefaultSounds scene additively, settles the sounds bundle and finishes. Each step is
 * awaited with yield return, so the steps run strictly in that order. Progress is shown as text on
 * LoadingCanvasController and reported through DLCReady, BundleReady and Completed messages, and
 * the DLCDownload config decides whether the bundle steps do real work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DLCModule = global::Melvezo.DLCModule;
using UnityEngine;
using MT;

public class LoadingController : Module {
	public class DLCReady : SuccessMessageBase {}
	public class BundleReady : SuccessMessageBase {}
	public class Completed : SuccessMessageBase {}

	[Injection] BundleModule bundleModule;
	[Injection] ToyModule toyModule;
	[Injection] ConnectionModule connectionModule;
	[Injection] ServerModule serverModule;
	[SceneObject("UIRoot")] Transform uiRootTr;

	/// <summary>
	/// Mirrors bundleModule.IsInitialized; LoadBundles uses it as the BundleReady result.
	/// </summary>
	public bool IsBundleReady { get { return this.bundleModule.IsInitialized; } }

	public override void OnRegistered() {
		HideUI();
		Chore.Execute(InitializeChore);
	}

	public override void OnUnregistering() {
	}

	[Handler]
	void Handler(Melvezo.DLCModule.Loaded msg) {
		LoadingCanvasController.Show("DLC: " + msg.DLC.Def.Name + "Loaded: " + (msg.Success ? "Success" : "Failed"));
	}

	void HideUI() {
		// Only direct children of UIRoot whose names end in Canvas are deactivated; other children
		// and deeper objects keep their state.
		for (int i = 0; i < uiRootTr.childCount; i++) {
			Transform canvas = uiRootTr.GetChild(i);
			if(canvas.name.EndsWith("Canvas")) {
				canvas.SetActive(false);
			}
		}
	}

    IEnumerator InitializeChore() {
		Funnel.Send("Download2_Start");
		MT.NxAdsModule.TrackingEvent("02_DL START", false);

		yield return LoadDLC();

		yield return LoadBundles();		

		var scouter = GameSystem.FindModule<Scouter>();
		// A missing Scouter counts as not batch mode, so the connection opens unless a Scouter
		// exists and reports batch mode.
		if(scouter == null || !scouter.IsScouterBatchMode()) {
			connectionModule.Open();
		}

		yield return LoadDefaultSounds();

		yield return SettleBundleSounds();

		Finish();
	}

	IEnumerator LoadDLC() {
		if(!GameSystem.IsConfigOn("DLCDownload")) {
			yield return WaitFor.Update();
			yield return Exit.DispatchResult(new DLCReady(), true);
		}
		// Screen sleep stays disabled until Finish restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		var bundlePath = GameSystem.Config["BundlePath"];
		var personalBundle = GameSystem.Config["PersonalBundle"];
		// A non-empty PersonalBundle replaces the configured BundlePath with a personal bundle
		// address built from its value.
		if(!personalBundle.IsNullOrEmpty()) {
			bundlePath = $"https://files.example/MT/Bundles/Personal/{personalBundle}";
		}
	
		LoadingCanvasController.Show("Loading DLCs...");
		// Only the Live variant sends the configured Version; other variants pass null.
		var versionStr = GameSystem.IsConfigCase("Variant", "Live") ? GameSystem.Config["Version"] : null;
		// The loop has no break. Its only way out is the Exit.DispatchResult yield after a
		// successful request, and each failure waits 0.5 seconds before retrying.
		while(true) {
			var req = DLCModule.MakeBundleLoadRequest(bundlePath, versionStr);
			yield return WaitFor.Reply(req);
			if(req.Success) {
				yield return Exit.DispatchResult(new DLCReady(), true);
			}
			LoadingCanvasController.Show("Connection is not stable. Retrying...");
			yield return WaitFor.Seconds(0.5f);
		}
	}
	IEnumerator LoadBundles() {
		if(GameSystem.IsConfigOn("DLCDownload")) {
			LoadingCanvasController.Show("Initializing Bundles...");
			bundleModule.Initialize();
			// Waits for BundleModule.Initialized, then dispatches BundleReady with whatever
			// IsBundleReady holds. A failed initialization is reported, not retried.
			yield return WaitFor.Message<BundleModule.Initialized>();
			new BundleReady{ Success = IsBundleReady }.Dispatch(null);
		} else {
			yield return WaitFor.Update();
			new BundleReady{ Success = true }.Dispatch(null);
		}
	}
	IEnumerator LoadDefaultSounds() {
		LoadingCanvasController.Show("Loading Default Sounds...");
		var soundLoadReq = new SceneLoadModule.LoadRequest {
			SceneName = "DefaultSounds",
			Additive = true
		};
		yield return WaitFor.Reply(soundLoadReq);
		GameObjectEx.MoveTo("DefaultSoundGroups", "Data", false);
	}
	IEnumerator SettleBundleSounds() {
		// The sounds bundle is settled only when DLCDownload is on, and only after the default
		// sounds scene has loaded.
		if(GameSystem.IsConfigOn("DLCDownload")) {
			var settleReq = new BundleModule.SettleBundleRequest {
				BundleName = "sounds"
			};
			yield return WaitFor.Reply(settleReq);
		}
	}

	IEnumerator ListAssets(string bundle) {
		var assetListReq = new BundleModule.ListAssetsRequest {
			BundleName = bundle
		};
		yield return WaitFor.Reply(assetListReq);
		Debug.Log("Assets: " + assetListReq.AssetNames.DumpString("\n"));
	}
	IEnumerator ListScenes(string bundle) {
		var assetListReq = new BundleModule.ListScenesRequest {
			BundleName = bundle
		};
		yield return WaitFor.Reply(assetListReq);
		Debug.Log("Scenes: " + assetListReq.ScenePaths.DumpString("\n"));
	}
	IEnumerator CheckConnection() {
		// Polls once per frame, showing the status text again each time, until serverModule
		// reports that it is open.
		while(!serverModule.IsOpened) {
			LoadingCanvasController.Show("Connecting to Server...");
			yield return Melvezo.WaitFor.Update();
		}
	}

	void Finish() {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		SceneManagerEx.RemoveEmptyScenes();
		new Completed{ Success = true }.Dispatch(null);
		
		GC.Collect();
	}
}
