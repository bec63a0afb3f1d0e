/*
 * Gives entities a one-shot Initialize that takes zero to four typed arguments and passes them to
 * the subclass's OnInitialize, and rolls back when that hook reports failure. Each variant
 * requires the NotInitialized state, moves to Initializing, injects the entity through GameSystem,
 * then calls OnInitialize. If the hook returns false, Initialize runs OnCleanup, uninjects the
 * entity and returns it to NotInitialized, so Initialize can be tried again. If the hook returns
 * true, the entity registers with EntitySystem and becomes Initialized. EntityBase.Cleanup later
 * undoes the registration and the injection.
 */
namespace Melvezo
{
    public abstract class DisposableEntity : EntityBase, IDisposableEntity
    {

        /// <summary>
        /// Subclass hook that runs after injection and before registration. Return false to abort;
        /// OnCleanup then runs at once, so it must cope with a partly built entity.
        /// </summary>
        protected abstract bool OnInitialize();

        protected DisposableEntity()
        {
        }

        public bool Initialize()
        {
            // Only NotInitialized passes. Calling Initialize twice, or from inside OnInitialize or
            // OnCleanup, throws through ThrowException.
            if (!this.IsNotInitialized)
            {
                ThrowException("Initialize");
            }

            this.InternalState = EntityState.Initializing;

            // Injection comes before OnInitialize so that whatever Inject supplies is already in
            // place when the hook runs.
            GameSystem.Inject(this);
            if (!OnInitialize())
            {
                // Rollback runs in reverse order, OnCleanup before Uninject. The state ends as
                // NotInitialized rather than Initializing, so a later Initialize call is accepted.
                OnCleanup();
                GameSystem.Uninject(this);
                this.InternalState = EntityState.NotInitialized;
                return false;
            }

            // Registration is reached only after OnInitialize succeeds, so this path never
            // registers an entity whose hook failed.
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }
    }

    /// <summary>
    /// Follows the same sequence as the argument-less class. These generic classes derive from
    /// EntityBase directly, not from each other, so an entity derives from only one of them.
    /// </summary>
    public abstract class DisposableEntity<T1> : EntityBase, IDisposableEntity<T1>
    {
        protected abstract bool OnInitialize(T1 arg1);

        protected DisposableEntity()
        {
        }

        public bool Initialize(T1 arg1)
        {
            if (!this.IsNotInitialized)
            {
                ThrowException("Initialize");
            }

            this.InternalState = EntityState.Initializing;

            GameSystem.Inject(this);
            if (!OnInitialize(arg1))
            {
                OnCleanup();
                GameSystem.Uninject(this);
                this.InternalState = EntityState.NotInitialized;
                return false;
            }
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }
    }

    public abstract class DisposableEntity<T1, T2> : EntityBase, IDisposableEntity<T1, T2>
    {
        protected abstract bool OnInitialize(T1 arg1, T2 arg2);

        protected DisposableEntity()
        {
        }

        public bool Initialize(T1 arg1, T2 arg2)
        {
            if (!this.IsNotInitialized)
            {
                ThrowException("Initialize");
            }

            this.InternalState = EntityState.Initializing;

            GameSystem.Inject(this);
            if (!OnInitialize(arg1, arg2))
            {
                OnCleanup();
                GameSystem.Uninject(this);
                this.InternalState = EntityState.NotInitialized;
                return false;
            }
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }
    }

    public abstract class DisposableEntity<T1, T2, T3> : EntityBase, IDisposableEntity<T1, T2, T3>
    {
        protected abstract bool OnInitialize(T1 arg1, T2 arg2, T3 arg3);

        protected DisposableEntity()
        {
        }

        public bool Initialize(T1 arg1, T2 arg2, T3 arg3)
        {
            if (!this.IsNotInitialized)
            {
                ThrowException("Initialize");
            }

            this.InternalState = EntityState.Initializing;

            GameSystem.Inject(this);
            if (!OnInitialize(arg1, arg2, arg3))
            {
                OnCleanup();
                GameSystem.Uninject(this);
                this.InternalState = EntityState.NotInitialized;
                return false;
            }
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }
    }

    public abstract class DisposableEntity<T1, T2, T3, T4> : EntityBase, IDisposableEntity<T1, T2, T3, T4>
    {
        protected abstract bool OnInitialize(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

        protected DisposableEntity()
        {
        }

        public bool Initialize(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (!this.IsNotInitialized)
            {
                ThrowException("Initialize");
            }

            this.InternalState = EntityState.Initializing;

            GameSystem.Inject(this);
            if (!OnInitialize(arg1, arg2, arg3, arg4))
            {
                OnCleanup();
                GameSystem.Uninject(this);
                this.InternalState = EntityState.NotInitialized;
                return false;
            }
            EntitySystem.Register(this);

            this.InternalState = EntityState.Initialized;
            return true;
        }
    }
}
