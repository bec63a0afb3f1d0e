namespace Melvezo
{
	/// <summary>
	/// An FSM part that is set up as an entity. Subclasses provide OnSetup and receive their
	/// context through SetContext.
	/// </summary>
	public abstract class FormalFSMPartBase : FSMPartBase, IResettableEntity
	{
		public abstract void SetContext(object context);

		protected abstract bool OnSetup();

		#region Entity
		/// <summary>
		/// 엔터티를 구성한다. Inject -> OnSetup -> Register 순서로 호출된다.
		/// </summary>
		public bool Setup()
		{
			/// 재설정
			if (IsInitialized)
			{
				// Calling Setup on a part that is already initialized tears it down first, so
				// Setup also acts as a reset.
				Cleanup();
			}

			/// 현재 설정이 허가되지 않는 상태에서는 예외를 발생시킨다.
			if (!IsNotInitialized)
				ThrowException("Setup");

			InternalState = EntityState.Initializing;
			GameSystem.Inject(this);

			/// 엔터티 OnSetup 실행
			if (!OnSetup())
			{
				// On failure the finished steps are undone in reverse order and the state returns
				// to NotInitialized.
				OnCleanup();
				GameSystem.Uninject(this);
				InternalState = EntityState.NotInitialized;
				return false;
			}

			/// 모듈에 엔터티를 등록한다.
			EntitySystem.Register(this);

			/// 초기화 되었다
			InternalState = EntityState.Initialized;
			return true;
		}
		#endregion
	}

	public abstract class FormalFSMPart<TContext> : FormalFSMPartBase where TContext : class
	{
		public TContext Context { get; protected set; }

		public override void SetContext(object context)
		{
			// A context of the wrong type becomes null instead of throwing.
			Context = context as TContext;
		}
	}
}
