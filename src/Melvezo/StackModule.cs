/*
 * Chains modules into a stack where each module knows the one pushed above it (Top) and the one
 * below it (Bottom). The IModule update calls run the OnTop hooks only for a module with nothing
 * above it, and the Always hooks every tick. Pushing registers the new module and links it above
 * this one. Popping unlinks the top module and unregisters it.
 */
using UnityEngine;

namespace Melvezo
{
	public class StackModule : IModule
	{
		public StackModule Top { get; private set; }
		public StackModule Bottom { get; private set; }

		public bool IsStacked { get { return Top != null; } }

		void IModule.Update()
		{
			if (IsStacked == false)
			{
				UpdateOnTop();
			}

			UpdateAlways();
		}

		void IModule.FixedUpdate()
		{
			if (IsStacked == false)
			{
				FixedUpdateOnTop();
			}

			FixedUpdateAlways();
		}

		void IModule.LastUpdate()
		{
			if (IsStacked == false)
			{
				LastUpdateOnTop();
			}

			LastUpdateAlways();
		}

		void IModule.OnRegistered()
		{
			OnRegistered();
		}

		void IModule.OnUnregistering()
		{
			// Removes the module above this one before detaching from the one below, so the stack
			// is taken down from the top.
			if (IsStacked)
			{
				GameSystem.UnregisterModule(Top);
				Top = null;
			}

			if (Bottom != null)
			{
				Bottom.OnUnstacking();
				Bottom.Top = null;
				Bottom = null;
			}

			OnUnregistering();
		}
		
		protected T PushModule<T>(T module) where T : StackModule
		{
			// Only one module may sit directly above; a second push returns null.
			if (IsStacked)
			{
				Debug.LogError("StackModule.PushModule(): Already stacked.");
				return default(T);
			}

			GameSystem.RegisterModule(module);
			Top = module;
			module.Bottom = this;
			OnStacked();
			return module;
		}

		protected void PopModule()
		{
			if (Bottom == null)
			{
				Debug.Log("StackModule.PopModule(): Not stacked.");
				return;
			}

			if (IsStacked)
			{
				Debug.Log("StackModule.PopModule(): Not module on top.");
				return;
			}

			// Bottom is cleared before unregistering; if unregistering runs this module's
			// OnUnregistering, its Bottom branch then finds nothing and OnUnstacking is not called
			// a second time.
			Bottom.OnUnstacking();
			Bottom.Top = null;
			Bottom = null;
			GameSystem.UnregisterModule(this);
		}
		
		protected virtual void UpdateOnTop()
		{
		}
		
		protected virtual void UpdateAlways()
		{
		}
		
		protected virtual void OnRegistered()
		{
		}
		
		protected virtual void OnUnregistering()
		{
		}
		
		protected virtual void OnStacked()
		{
		}
		
		protected virtual void OnUnstacking()
		{
		}

		protected virtual void FixedUpdateOnTop()
		{
		}
		
		protected virtual void FixedUpdateAlways()
		{
		}

		protected virtual void LastUpdateOnTop()
		{
		}
		
		protected virtual void LastUpdateAlways()
		{
		}
	}
}
