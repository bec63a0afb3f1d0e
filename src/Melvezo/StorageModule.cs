/*
 * Provides persistence modules for LocalStorage types. The static helpers scan registered modules
 * and forward to the StorageModule whose Type equals the storage type T, or to all of them.
 * StorageModule<T> loads on registration and falls back to defaults. Save requests are delayed and
 * coalesced in Update, while SaveNow and unregistering write at once. Each write reports
 * SaveSucceeded or SaveFailed as a message.
 */
using System;
using UObject = UnityEngine.Object;

namespace Melvezo
{
	public abstract class StorageModule : Module
	{
		public System.Type Type { get; protected set; }
		
		/// <summary>
		/// T is the storage type, not the module type: StorageModule&lt;Settings&gt; is found by
		/// Save&lt;Settings&gt;(). Only the first match in module order is used, and nothing
		/// happens if none is registered.
		/// </summary>
		public static void Save<T>()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				if (smod.Type != typeof(T)) continue;
				smod.Save();
				break;
			}
		}

		public static void SaveNow<T>()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				if (smod.Type != typeof(T)) continue;
				smod.SaveNow();
				break;
			}
		}

		/// <summary>
		/// Sends a delayed save request to every registered storage module, whatever its type.
		/// </summary>
		public static void SaveAll()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				smod.Save();
			}
		}
		
		public static void SaveAllNow()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				smod.SaveNow();
			}
		}
		
		public static void MakeDefault<T>()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				if (smod.Type != typeof(T)) continue;
				smod.MakeDefault();
				break;
			}
		}

		public static void Delete<T>()
		{
			for (int i = 0; i < GameSystem.ModuleManager.Modules.Count; i++)
			{
				var info = GameSystem.ModuleManager.Modules[i];
				var smod = info.Module as StorageModule;
				if (smod == null) continue;
				if (smod.Type != typeof(T)) continue;
				smod.Delete();
				break;
			}
		}
		
		public abstract void Save();
		public abstract void SaveNow();
		public abstract void MakeDefault();
		public abstract void Delete();
	}
	
	public class StorageModule<T> : StorageModule where T:LocalStorage, new()
	{
		public class SaveSucceeded : MessageBase
		{
		}
		
		public class SaveFailed : MessageBase
		{
			public string Output;
		}

		public T Storage { get; private set; }

		public const float DEFAULT_SAVE_DELAY_INTERVAL = 3.0f;
		public float SaveDelayInterval = DEFAULT_SAVE_DELAY_INTERVAL;

		bool isSaveRequested = false;
		float saveRequestTime;
		
		/// <summary>
		/// Reused for every successful save, whereas each failure gets a new SaveFailed carrying
		/// its own text.
		/// </summary>
		SaveSucceeded saveSucceededMsg = new SaveSucceeded();
		
		public StorageModule()
		{
			Type = typeof(T);
			Storage = new T();
			Storage.MakeDefault(); // keep safe
		}

		public System.DateTime Timestamp { get { return Storage.Timestamp; } }

		#region [Module Overrides]
		public override void OnRegistered()
		{
			if (Storage.Load() == false)
			{
				Storage.MakeDefault();
			}
		}

		public override void Update()
		{
			// Every Save call moves saveRequestTime, so the write happens SaveDelayInterval after
			// the last call. With calls at 10.0 and 12.0 and the default 3.0, the write runs on
			// the first Update after 15.0.
			if (isSaveRequested &&
			    saveRequestTime + SaveDelayInterval < UnityEngine.Time.realtimeSinceStartup)
			{
				DoSave();
				isSaveRequested = false;
			}
		}

		public override void OnUnregistering()
		{
			// Writes even when no save was requested, so unregistering always persists the current
			// state.
			DoSave();
		}
		#endregion

		public override void Save()
		{
			isSaveRequested = true;
			saveRequestTime = UnityEngine.Time.realtimeSinceStartup;
		}

		public override void SaveNow()
		{
			DoSave();
			// Cancels any pending delayed save, since the state has just been written.
			isSaveRequested = false;
		}

		public override void MakeDefault()
		{
			Storage.MakeDefault();
		}

		public override void Delete()
		{
			Storage.Delete();
		}

		void DoSave()
		{
			// Only IOException is turned into SaveFailed; any other exception from Save propagates
			// to the caller.
			try
			{
				Storage.Save();
				saveSucceededMsg.Dispatch();
			}
			catch (System.IO.IOException ex)
			{
				var msg = new SaveFailed() { Output = ex.Message };
				msg.Dispatch();
			}
		}
	}
}
