/*
 * Base component that ties a Unity object to GameSystem by injecting it, checking its requirements
 * and registering its handler methods. If GameSystem is not ready yet, it waits through InitHook.
 * Awake and OnEnable both try to initialize, and the isInitialized flag makes repeated calls
 * harmless. On CleaningUp it tears down and re-hooks, so it initializes again on the next startup.
 * OnInitialized and OnCleanup are the extension points.
 */
using System;
using UnityEngine;

namespace Melvezo
{
	public class UnityComponent : MonoBehaviour
	{
		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		/// <summary>
		/// Passes a null receiver to the forwarder set up in RegisterObject; DispatchTo supplies an
		/// explicit receiver.
		/// </summary>
		public bool Dispatch(MessageBase msg, object filter)
		{
			return nodeForwarder.Dispatch(null, msg, filter);
		}

		public bool DispatchTo(object receiver, MessageBase msg, object filter)
		{
			return nodeForwarder.Dispatch(receiver, msg, filter);
		}

		public bool InnerDispatch(MessageBase msg, object filter)
		{
			if (nodeDispatcher == null)
			{
				Debug.LogWarning("UnityComponent.InnerDispatch(): No DispatcherNodeComponent exists: " + transform.GetFullName());
				return false;
			}

			return nodeDispatcher.Dispatch(null, msg, filter);
		}

		protected virtual void OnInitialized()
		{
		}

		protected virtual void OnCleanup()
		{
		}

		protected virtual void Awake()
		{
			if (GameSystem.IsInitialized)
			{
				Initialize();
			}
			else
			{
				Hook();
			}
		}

		protected virtual void OnEnable()
		{
			if (GameSystem.IsInitialized)
			{
				Initialize();
			}
			else
			{
				Hook();
			}
		}

		protected virtual void OnDestroy()
		{
			Cleanup();
			Unhook();
		}

		[Handler]
		void Handler(GameSystem.CleaningUp msg)
		{
			Cleanup();
			Hook();
		}

		void Hook()
		{
			// Both flags stop Initialize from being added to InitHook twice or after
			// initialization has already happened.
			if (isInitHooked || isInitialized)
			{
				return;
			}

			GameSystem.InitHook += Initialize;
			isInitHooked = true;
		}

		void Unhook()
		{
			if (!isInitHooked)
			{
				return;
			}

			GameSystem.InitHook -= Initialize;
			isInitHooked = false;
		}

		void Initialize()
		{
			// Unhooking first means a later InitHook firing will not call this component again.
			Unhook();

			if (isInitialized)
			{
				return;
			}

			RegisterObject();

			isInitialized = true;

			OnInitialized();
		}

		void Cleanup()
		{
			if (!isInitialized)
			{
				return;
			}

			OnCleanup();

			if (GameSystem.IsInitialized)
			{
				UnregisterObject();
			}

			isInitialized = false;
		}

		void RegisterObject()
		{
			if (!GameSystem.RequirementManager.AssureRequirement(this))
			{
				return;
			}

			GameSystem.Inject(this);

			var dispatcherNodeComponent = GetComponent<DispatcherNodeComponent>();
			if (dispatcherNodeComponent != null)
			{
				nodeDispatcher = dispatcherNodeComponent.Dispatcher;
			}

			// Methods are registered with true on the node dispatcher and with false on the global
			// one; UnregisterObject undoes these steps in reverse order.
			if (nodeDispatcher != null)
			{
				nodeDispatcher.RegisterMethods(this, null, true);
			}
			GameSystem.Dispatcher.RegisterMethods(this, null, false);

			nodeForwarder.Setup(this);
		}

		void UnregisterObject()
		{
			GameSystem.Dispatcher.UnregisterMethods(this, null, false);
			if (nodeDispatcher != null)
			{
				nodeDispatcher.UnregisterMethods(this, null, true);
			}
			GameSystem.Uninject(this);

			GameSystem.RequirementManager.ReleaseRequirement(this);
		}

		[NonSerialized]
		bool isInitHooked;
		[NonSerialized]
		bool isInitialized;
		
		Dispatcher nodeDispatcher;
		NodeForwarder nodeForwarder = new NodeForwarder();
	}
}
