/*
 * Base class for every entity. It gives each instance a sequential Id shared across all types, and
 * a four-state lifecycle driven by Cleanup and the protected Begin/End/Revoke helpers. Subclasses
 * that write their own initialization call BeginInitialize or BeginSetup and do their work. On
 * success they return EndInitialize or EndSetup; on failure they return RevokeInitialize or
 * RevokeSetup. The Setup helpers accept an already initialized entity by cleaning it first.
 */
using UnityEngine;
using System;
using JetBrains.Annotations;

namespace Melvezo
{
	public abstract class EntityBase
	{
        static int s_id = 0;

        public enum EntityState
        {
            NotInitialized,
            Initializing,
            Initialized,
            CleaningUp,
        }

        public EntityState InternalState { get; protected set; }
        public bool IsNotInitialized { get { return this.InternalState == EntityState.NotInitialized; } }
        public bool IsInitializing { get { return this.InternalState == EntityState.Initializing; } }
        public bool IsInitialized { get { return this.InternalState == EntityState.Initialized; } }
        public bool IsCleaningUp { get { return this.InternalState == EntityState.CleaningUp; } }

        public int Id { get; private set; }

        protected EntityBase()
        {
            // Pre-increments the shared counter: the first entity created gets Id 1, the next gets
            // 2, across all entity types.
            this.Id = s_id = s_id + 1;
        }

        protected abstract void OnCleanup();

        public virtual void Update()
        {
        }

        /// <summary>
        /// In NotInitialized, Cleanup returns without doing anything, so repeated calls have no
        /// effect. In Initializing or CleaningUp it throws, which includes calling Cleanup again
        /// from inside OnCleanup.
        /// </summary>
        public virtual void Cleanup()
        {
            if (this.IsNotInitialized)
                return;

            if (!this.IsInitialized)
                ThrowException("CleanUp");

            this.InternalState = EntityState.CleaningUp;
            OnCleanup();

            // OnCleanup runs while the entity is still registered and injected; both are undone
            // only after it returns.
            EntitySystem.Unregister(this);
            GameSystem.Uninject(this);

            this.InternalState = EntityState.NotInitialized;
        }

        protected void BeginInitialize()
        {
            if (!IsNotInitialized)
                ThrowException("BeginInitialize");

            this.InternalState = EntityState.Initializing;
            GameSystem.Inject(this);
        }

        /// <summary>
        /// Returns true so a subclass can end its initialization with return EndInitialize();.
        /// </summary>
        protected bool EndInitialize()
        {
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }

        protected bool RevokeInitialize()
        {
            // There is no Unregister call here, because EntitySystem.Register is reached only in
            // EndInitialize.
            OnCleanup();
            GameSystem.Uninject(this);
            this.InternalState = EntityState.NotInitialized;
            return false;
        }

        protected void BeginSetup()
        {
            if (IsInitialized)
                Cleanup();

            if (!IsNotInitialized)
                ThrowException("BeginSetup");

            this.InternalState = EntityState.Initializing;
            GameSystem.Inject(this);
        }

        protected bool EndSetup()
        {
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }

        protected bool EndSetup(MessageBase msg)
        {
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            // The message is dispatched only after the state is Initialized, and Dispatch receives
            // a null argument.
            msg.Dispatch(null);
            return true;
        }
            
        protected bool RevokeSetup()
        {
            OnCleanup();
            GameSystem.Uninject(this);
            this.InternalState = EntityState.NotInitialized;
            return false;
        }

        [ContractAnnotation("=> halt")]
        protected void ThrowException(string methodName)
        {
            // Produces, for example, "Game.Foo: CleanUp() invoked while Initializing".
            throw new System.Exception(GetType().FullName + ": " + methodName + "() invoked while " + this.InternalState.ToString());
        }
    }
}
