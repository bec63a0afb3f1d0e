/*
 * Builds and caches reflection metadata about a context class, and pools per-event handler tables
 * that route each event to the handler for the current state. GetClassInfo is the entry point.
 * CreateClassInfo collects methods marked with FSMAttribute and fields marked with
 * FSMPartAttribute, recursing into the part field types. ParseStateInfo then maps those methods
 * onto the integer values of a given state enum and recurses into the parts. The metadata cache,
 * the creator table and the handler pool are static, so every FSM instance shares them. A handler
 * taken with SpawnStateHandler goes back through DespawnStateHandler under the same event type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
	public class FSM
	{
		/// <summary>
		/// 한 프레임에 너무 많이 상태전이가 일어나는것을 방지한다.
		/// </summary>
		public const int MAX_CONT_SWITCHING = 100;


		/// <summary>
		/// Chooses the clock for both ResetStateBeginTime and StateElapsedTime, so changing it
		/// between those calls mixes the two clocks.
		/// </summary>
		public bool UseRealtime = false;

		/// <summary>
		/// Reference point for StateElapsedTime; ResetStateBeginTime sets it to the current time on
		/// the selected clock.
		/// </summary>
		public float StateBeginTime;

		/// <summary>
		/// 상태변화를 추적하기 위해서 디버깅 메세지를 출력한다.
		/// </summary>
		public bool TraceStateChange = false;
		public int DebugId;

		/// <summary>
		/// Elapsed time is now minus StateBeginTime; for example, with a begin time of 10.0 and a
		/// clock reading of 12.5 it yields 2.5.
		/// </summary>
		public float StateElapsedTime { get { return ( UseRealtime ? TimeEx.RealtimeSinceStartup : Time.time ) - StateBeginTime; } }

		/// <summary>
		/// The base class has no states and returns null; subclasses override this.
		/// </summary>
		public virtual string CurrentStateName { get { return null; } }


		#region [Class] ClassInfo
		/// <summary>
		/// Context 클래스가 가진 정보.
		/// </summary>
		protected class ClassInfo
		{
			/// <summary>
			/// Metadata for one handler method. StateTypeToStateInts is filled by
			/// ParseMethodByState with one entry per state enum type.
			/// </summary>
			public class Method
			{
				public MethodInfo Info;
				public Type EventType;
				public bool IsDispatcherMessage;
				public bool IsChoreHandler;
				public Type HandlerType;
				public FSMAttribute[] Attributes;
				public HandlerAttribute HandlerAttr;
				public Type DgType;
				/// <summary>
				/// Keyed by state enum type, so the same class metadata can serve several state
				/// enums.
				/// </summary>
				public Dictionary<Type, List<int>> StateTypeToStateInts = new Dictionary<Type, List<int>>();
			}

			/// <summary>
			/// A field holding a sub-FSM, together with the metadata of that field's declared type.
			/// </summary>
			public class Part
			{
				public FieldInfo Field;
				public ClassInfo Class;
				public FSMPartAttribute Attribute;
			}

			public Type Type;

			/// <summary>
			/// Stays null for abstract types, and is also null when no parameterless constructor
			/// exists.
			/// </summary>
			public ConstructorInfo DefaultConstructor;


			public bool IsFSMPart;

			/// <summary>
			/// True when some base of the type is FormalFSMPart&lt;T&gt;; FormalContextType is then
			/// that T.
			/// </summary>
			public bool IsFormalFSMPart;

			public Type FormalContextType;

			/// <summary>
			/// Set when any extracted method returns IEnumerator.
			/// </summary>
			public bool IsExistChoreHandler;

			/// <summary>
			/// State enum types already run through ParseStateInfo for this class; used to skip
			/// repeated parsing.
			/// </summary>
			public HashSet<Type> StateTypes = new HashSet<Type>();

			public List<Method> Methods = new List<Method>();

			public List<Part> Parts = new List<Part>();

			/// <summary>
			/// StateInt 마다 담당하는 메서드 리스트.
			/// </summary>
			public Dictionary<Type, int, List<Method>> StateIntToDispatcherMethods = new Dictionary<Type, int, List<Method>>();
		}

		/// <summary>
		/// One entry per context type, added at the end of CreateClassInfo.
		/// </summary>
		private static Dictionary<Type, ClassInfo> classInfoes = new Dictionary<Type, ClassInfo>();

		/// <summary>
		/// A cached class is still parsed for a state type it has not seen; a state type already
		/// seen returns immediately inside ParseStateInfo.
		/// </summary>
		protected FSM.ClassInfo GetClassInfo( Type type, Type stateType )
		{
			ClassInfo classInfo = classInfoes.GetOrDefault( type ) ?? CreateClassInfo( type );
			ParseStateInfo( classInfo, stateType );

			return classInfo;
		}
		#endregion


		#region [Class] BaseStateHandler
		/// <summary>
		/// Non-generic base so that the pool and callers can hold handlers without knowing TEvent.
		/// </summary>
		protected abstract class StateHandler
		{
			public abstract bool Add( int stateInt, object handler );
			public abstract void Dispatch( int stateInt, object e );
			public abstract void Reset();
			public abstract object DebugObject();
		}

		/// <summary>
		/// 메세지 타입별로 각각 StateDispatcher가 생성된다.
		/// </summary>
		/// <remarks>
		/// 예) AI의 상태가 3개이고 핸들러 메서드가 2개일 때.
		/// 
		/// dispatcher의 구성
		///   { _dispatcher[&lt;Type:MessageOf_A&gt;]	= stateHandler }
		///   { _dispatcher[&lt;Type:MessageOf_B&gt;]	= stateHandler }
		/// 
		/// stateHandler 구성
		///   { [ StateOf_AI_1 ]	= handler_A }
		///   { [ StateOf_AI_2 ]	= handler_B }
		///   { [ StateOf_AI_3 ]	= null }
		/// </remarks>
		protected class StateHandler<TEvent> : StateHandler where TEvent : class
		{
			/// <summary>
			/// At most one handler per state integer; states with no entry ignore the event.
			/// </summary>
			private Dictionary<int, Action<TEvent>> stateIntToHandler = new Dictionary<int, Action<TEvent>>();

			public override bool Add( int stateInt, object handler )
			{
				// Replaces any earlier handler for the state; a handler that is not an
				// Action<TEvent> is stored as null by the cast.
				return stateIntToHandler.AddOrUpdate( stateInt, handler as Action<TEvent> );
			}

			public override void Dispatch( int stateInt, object e )
			{
				// Looks up the current state's handler; if the payload is not a TEvent, the
				// handler receives null.
				Action<TEvent> handler = stateIntToHandler.GetOrDefault( stateInt );
				if ( handler != null )
					handler( e as TEvent );
			}

			public override void Reset()
			{
				// Clears every state so a pooled handler carries no registrations into its next
				// use.
				stateIntToHandler.Clear();
			}

			public override object DebugObject()
			{
				return stateIntToHandler;
			}	
		}
		#endregion


		#region StateHandler Management
		// -------------------------------------------- StateHandler --------------------------------------------
		private static Dictionary<Type, Func<object>> stateHandlerCreators = new Dictionary<Type, Func<object>>();

		/// <summary>
		/// Free handlers per event type; a list is created on the first spawn for that type.
		/// </summary>
		private static Dictionary<Type, List<StateHandler>> stateHandlerPool = new Dictionary<Type, List<StateHandler>>();

		// Add-on(Device별로 별도 등록) 발생하는 이벤트의 종류에 대해서 StateHandler를 미리 만들어낸다.
		public static void Prepare<TEvent>() where TEvent : class
		{
			// The generic lambda builds the handler without reflection; TryAdd keeps the first
			// creator registered for a type.
			Func<object> creator = delegate { return new StateHandler<TEvent>(); };
			stateHandlerCreators.TryAdd( typeof( TEvent ), creator );
		}

		public static void PrepareAot<TEvent>() where TEvent : class
		{
			// Registers no creator, unlike Prepare.
			AotCompile.Reify<StateHandler<TEvent>>();
		}

		protected Func<object> GetStateHandlerCreator( Type eventType )
		{
			// Falls back to the reflection-based creator, which stores itself in
			// stateHandlerCreators for later calls.
			return stateHandlerCreators.GetOrDefault( eventType ) ?? CreateHandlerCreator( eventType );
		}

		protected StateHandler SpawnStateHandler( Type eventType )
		{
			List<StateHandler> pool = stateHandlerPool.GetOrDefault( eventType );
			// The pool list is created here so that a later despawn for this type finds it.
			if ( pool == null )
			{
				pool = new List<StateHandler>();
				stateHandlerPool.Add( eventType, pool );
			}
			// Reuses the most recently returned handler before creating a new one.
			if ( pool.Count > 0 )
				return pool.RemoveLast();

			Func<object> creator = GetStateHandlerCreator( eventType );
			return creator() as StateHandler;
		}

		protected void DespawnStateHandler( Type eventType, StateHandler stateHandler )
		{
			// A type never spawned has no pool; the handler is logged and dropped.
			List<StateHandler> pool = stateHandlerPool.GetOrDefault( eventType );
			if ( pool == null )
			{
				Debug.LogError( "FSM.DespawnStateHandler(): Never spawned: " + eventType.FullName );
				return;
			}

			// Resets the handler before pooling, so the next spawn starts empty.
			stateHandler.Reset();
			pool.Add( stateHandler );
		}
		#endregion


		/// <summary>
		/// Registers generic creators for the four built-in events, so these never take the
		/// reflection path.
		/// </summary>
		static FSM()
		{
			Prepare<BeginState>();
			Prepare<Updating>();
			Prepare<EndState>();
			Prepare<Initializing>();
		}

		public FSM()
		{
		}

		/// <summary>
		/// 상태 시점을 리셋하고 싶은 경우 쓴다.
		/// </summary>
		public void ResetStateBeginTime()
		{
			// Restarts StateElapsedTime at zero.
			StateBeginTime = ( UseRealtime ? TimeEx.RealtimeSinceStartup : Time.time );
		}

		/// <summary>
		/// 명시적으로 FSM 상태 전이를 요청한다.
		/// </summary>
		/// <param name="recurrentable">상태 전이를 호출한 이벤트 메서드에서 호출하는 경우 true모드에서만 가능하다.</param>
		public virtual bool SwitchTo( string stateName, bool recurrentable = false )
		{
			// Placeholder; subclasses with real states override this.
			Debug.LogError( "FSM.SwitchTo(): Not Implemented" );
			return false;
		}

		/// <summary>
		/// The class is cached only after ExtractParts, which may first create metadata for part
		/// field types.
		/// </summary>
		private ClassInfo CreateClassInfo( Type contextType )
		{
			ClassInfo classInfo = new ClassInfo();
			classInfo.Type = contextType;

			// Abstract types are never constructed, so no constructor is looked up for them.
			if ( !contextType.IsAbstract )
				classInfo.DefaultConstructor = contextType.GetConstructor( Reflection.ZERO_TYPE_ARRAY );

			classInfo.IsFSMPart = contextType.IsSubclassOf( typeof( FSMPartBase ) );
			if ( classInfo.IsFSMPart )
			{
				// Example: for class P : FormalFSMPart<Ctx>, FormalContextType becomes Ctx.
				Type formalFSMPart = GetBaseFormalFSMPart( contextType );
				if ( formalFSMPart != null )
				{
					classInfo.IsFormalFSMPart = true;
					classInfo.FormalContextType = formalFSMPart.GetGenericArguments()[0];
				}
			}

			// [FSM] 어트리뷰트를 가진 함수를 extract한다.
			ExtractMethods( classInfo );

			// [FSM.FSMPart] 어트리뷰트를 가진 필드를 extract한다.
			ExtractParts( classInfo );

			classInfoes.Add( classInfo.Type, classInfo );
			return classInfo;
		}

		/// <summary>
		/// Starts at the direct base and walks up to object, returning the nearest generic
		/// FormalFSMPart&lt;&gt; base or null.
		/// </summary>
		private Type GetBaseFormalFSMPart( Type type )
		{
			type = type.BaseType;
			while ( type != typeof( object ) )
			{
				if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( FormalFSMPart<> ) )
					return type;

				type = type.BaseType;
			}
			return null;
		}

		private void ExtractMethods( ClassInfo classInfo )
		{
			// ClassInfo 의 Method 리스트를 채운다.
			// 이 메서드를 BaseClass, Overriding Method 로도 extract하기 위해서는 GetMethods()시 BindingFlag 종류가 아래처럼 4개 중 하나는 선택되어야 한다.
			for ( Type type = classInfo.Type; type != typeof( object ); type = type.BaseType )
			{
				// The enclosing loop walks from the most derived type toward object; DeclaredOnly
				// makes each level list only its own methods, so derived declarations are recorded
				// first.
				MethodInfo[] methodInfos = type.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				foreach ( MethodInfo methodInfo in methodInfos )
				{
					FSMAttribute[] attrs = RetrieveFSMAttrbute( methodInfo );
					if ( attrs == null || attrs.Length == 0 )
						continue;
					// Parts cannot name states explicitly; they rely on ForAllState or on the
					// state guessed from the method name.
					if ( classInfo.IsFSMPart && HaveExplicitState( attrs ) )
					{
						Debug.LogError( "FSM.ExtractMethods(): FSMPart should not contain [FSM('SpecificState')]: " + methodInfo.DumpString() );
						continue;
					}

					// An IEnumerator return marks a chore handler and void marks a plain handler;
					// any other return type is rejected.
					bool isChoreHandler = methodInfo.ReturnType == typeof( IEnumerator );
					if ( !isChoreHandler && methodInfo.ReturnType != typeof( void ) )
					{
						Debug.LogError( "FSM.ExtractMethods(): Return Type Invalid: " + methodInfo.DumpString() );
						continue;
					}

					ParameterInfo[] paramInfos = methodInfo.GetParameters();
					// A handler takes exactly one parameter, whose type is the event type.
					if ( paramInfos.Length != 1 )
					{
						Debug.LogError( "FSM.ExtractMethods(): ParameterCount Invalid: " + methodInfo.DumpString() );
						continue;
					}

					Type eventType = paramInfos[0].ParameterType;
					if ( isChoreHandler && eventType != typeof( Updating ) )
					{
						Debug.LogError( "FSM.ExtractMethods(): FSM Chore Handler is only for Updating event." + methodInfo.DumpString() );
					}
					// Derived levels are visited first, so an already recorded virtual method with
					// the same name and event type means this base declaration is overridden and
					// skipped.
					if ( IsOverrided( classInfo, methodInfo.Name, eventType ) )
						continue;

					ClassInfo.Method m = new ClassInfo.Method();
					m.Info             = methodInfo;
					m.EventType        = eventType;
					// Events derived from MessageCore are dispatcher messages, and these always
					// end up with a HandlerAttribute, a default one if none is declared.
					m.IsDispatcherMessage = eventType.IsSubclassOf( typeof( MessageCore ) );
					m.IsChoreHandler      = isChoreHandler;
					// Example: a chore handler taking Updating gets Func<Updating, IEnumerator>,
					// and a void handler taking BeginState gets Action<BeginState>.
					m.HandlerType      = isChoreHandler ? typeof( Func<,> ).MakeGenericType( new Type[]{ eventType, typeof( IEnumerator ) } ) : typeof( Action<> ).MakeGenericType( new Type[]{ eventType } );
					m.Attributes       = attrs;
					m.HandlerAttr      = methodInfo.GetAttribute<HandlerAttribute>( inherit : false );
					if ( m.IsDispatcherMessage && m.HandlerAttr == null )
						m.HandlerAttr = new HandlerAttribute();
					m.DgType = DispatcherRegistry.DecideDelegateType( methodInfo.ReturnType, eventType );

					classInfo.Methods.Add( m );
					if ( m.IsChoreHandler )
						classInfo.IsExistChoreHandler = true;
				}
			}
		}

		/// <summary>
		/// True if any attribute names a specific state.
		/// </summary>
		private bool HaveExplicitState( FSMAttribute[] attrs )
		{
			foreach ( FSMAttribute attr in attrs )
			{
				if ( attr.State != null )
					return true;
			}
			return false;
		}

		private void ExtractParts( ClassInfo classInfo )
		{
			// 이 메서드를 BaseClass, Overriding Method 로도 extract하기 위해서는 GetFields()시 BindingFlag 종류가 아래처럼 4개 중 하나는 선택되어야 한다.
			// 부분FSM이라는 개념의 Injection이므로 At( SomeState )에 의해서 type별로 addon 등록해서 쓰는 개념과는 상관이 없다. 따라서 부분FSM의 경우, addon 체크 로직없이 field type만으로 해당 instance 필드를 extract해낸다.
			for ( Type type = classInfo.Type; type != typeof( object ); type = type.BaseType )
			{
				// Same derived-to-base walk as ExtractMethods, here over fields.
				FieldInfo[] fieldInfos = type.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				foreach ( FieldInfo fieldInfo in fieldInfos )
				{
					FSMPartAttribute attr = fieldInfo.GetAttribute<FSMPartAttribute>( inherit : false );
					if ( attr == null )
						continue;
					// A part field's declared type must derive from FSMPartBase.
					if ( !fieldInfo.FieldType.IsSubclassOf( typeof( FSMPartBase ) ) )
					{
						Debug.LogError( "FSM.ExtractParts(): [FSMPart] field should be inherited from FSMPart: " + fieldInfo.DumpString() );
						continue;
					}

					// The part type's metadata is built recursively before the outer class is
					// cached.
					ClassInfo innerClass = classInfoes.GetOrDefault( fieldInfo.FieldType ) ?? CreateClassInfo( fieldInfo.FieldType );
					// Checks the level that declares the field, not the most derived class.
					// Example: a field declared in Base holding FormalFSMPart<Ctx> requires Base
					// to be assignable to Ctx.
					if ( innerClass.IsFormalFSMPart && !innerClass.FormalContextType.IsAssignableFrom( type ) )
					{
						Debug.LogError( "FSM.ExtractParts(): Can't cast to TContext of FormalFSMPart: " + fieldInfo.DumpString() );
						continue;
					}

					ClassInfo.Part p = new ClassInfo.Part();
					p.Field          = fieldInfo;
					p.Class          = innerClass;
					p.Attribute      = attr;

					classInfo.Parts.Add( p );
				}
			}
		}

		private FSMAttribute[] RetrieveFSMAttrbute( MethodInfo methodInfo )
		{
			// Reads attributes on this declaration first, then falls back to inherited ones, for
			// overrides that do not repeat the attribute.
			FSMAttribute[] attrs = methodInfo.GetCustomAttributes( typeof( FSMAttribute ), false ) as FSMAttribute[];
			if ( attrs.Length == 0 )
				attrs = methodInfo.GetCustomAttributes( typeof( FSMAttribute ), true ) as FSMAttribute[];
			return attrs;
		}

		private List<int> ParseAttributeToStates( MethodInfo methodInfo, FSMAttribute[] attrs, Type stateType )
		{
			List<int> states = new List<int>( attrs.Length );
			foreach ( FSMAttribute attr in attrs )
			{
				// Any ForAllState attribute yields every enum value and ignores the other
				// attributes.
				if ( attr.ForAllState )
				{
					Array values = Enum.GetValues( stateType );
					for ( int i=0; i<values.Length; i++ )
						states.Add( (int)values.GetValue( i ) );
					return states;
				}
			}
			foreach ( FSMAttribute attr in attrs )
			{
				// Uses the attribute's explicit state, or otherwise guesses it from the method
				// name; a failed guess is logged and skipped.
				object s = attr.State ?? GuessState( stateType, methodInfo );
				if ( s == null )
				{
					Debug.LogError( "FSM.ParseAttributeToStates(): Can't guess State from MethodName: " + methodInfo.DumpString() + " / " + stateType.FullName );
					continue;
				}
				states.Add( (int)s );
			}
			return states;
		}

		private object GuessState( Type stateType, MethodInfo methodInfo )
		{
			// Tries the method name as an enum name ignoring case, then the name with a leading
			// "State" removed. For example, StateIdle fails the first try and matches Idle on the
			// second.
			object state = EnumEx.Parse( stateType, methodInfo.Name, ignoreCase : true );
			if ( state == null )
				state = EnumEx.Parse( stateType, methodInfo.Name.RemovePrefix( "State" ), ignoreCase : true );
			return state;
		}

		private bool IsOverrided( ClassInfo classInfo, string methodName, Type eventType )
		{
			foreach ( ClassInfo.Method method in classInfo.Methods )
			{
				if ( method.Info.Name == methodName && method.EventType == eventType && method.Info.IsVirtual )
					return true;
			}
			return false;
		}

		private void ParseStateInfo( ClassInfo classInfo, Type stateType )
		{
			// 이미 처리된 적이 있다면 무시한다.
			if ( classInfo.StateTypes.Contains( stateType ) )
				return;
			// Marked before recursing into parts, so a part type that leads back to this class
			// stops here.
			classInfo.StateTypes.Add( stateType );

			// 각 state별로 method를 파싱한다.
			ParseMethodByState( classInfo, stateType );

			// 어떤 state에 dispatcher message 타입별로 발생하는 이벤트를 처리할 담당 메서드가 어떤것인가?
			ClassifyDispatcherMessage( classInfo, stateType );

			// Inner Part는 재귀적으로 파싱한다.
			foreach ( ClassInfo.Part p in classInfo.Parts )
				ParseStateInfo( p.Class, stateType );
		}

		/// <summary>
		/// Methods that yield no state for this enum get no entry, and ClassifyDispatcherMessage
		/// then skips them.
		/// </summary>
		private void ParseMethodByState( ClassInfo classInfo, Type stateType )
		{
			foreach ( ClassInfo.Method method in classInfo.Methods )
			{
				List<int> states = ParseAttributeToStates( method.Info, method.Attributes, stateType );
				if ( states == null || states.Count == 0 )
					continue;

				method.StateTypeToStateInts.Add( stateType, states );
			}
		}

		/// <summary>
		/// FSM_Manager의 이벤트 발생 함수는 dispatcherMessage msg를 받아서 처리하도록 되어 있다.
		/// 메시지 타입, 현재 상태에 따라서, 그 이벤트를 핸들링할 수 있는 메서드들을 수집해둔다.
		/// </summary>
		private void ClassifyDispatcherMessage( ClassInfo classInfo, Type stateType )
		{
			// Groups dispatcher-message handlers by (state type, state). Example: two MessageCore
			// handlers both mapped to Idle produce one list of two methods under Idle.
			foreach ( ClassInfo.Method method in classInfo.Methods )
			{
				if ( !method.IsDispatcherMessage )
					continue;

				List<int> states = method.StateTypeToStateInts.GetOrDefault( stateType );
				if ( states == null )
					continue;

				foreach ( int state in states )
				{
					List<ClassInfo.Method> methodList = classInfo.StateIntToDispatcherMethods.GetOrDefault( stateType, state );
					if ( methodList == null )
					{
						methodList = new List<ClassInfo.Method>();
						classInfo.StateIntToDispatcherMethods.Add( stateType, state, methodList );
					}
					methodList.Add( method );
				}
			}
		}

		/// <summary>
		/// addon 에서 Message 핸들 메서드를 등록시킬 때 Func 타입으로 generic casting 없이 처리하기 위한 메서드.
		/// </summary>
		private Func<object> CreateHandlerCreator( Type eventType )
		{
			// Reflection path for event types not registered through Prepare; the creator is
			// cached, so later lookups hit stateHandlerCreators directly.
			Type stateHandlerType      = typeof( StateHandler<> ).MakeGenericType( new Type[]{ eventType } );
			ConstructorInfo ctor       = stateHandlerType.GetConstructor( Reflection.ZERO_TYPE_ARRAY );
			Func<object> dgStateHandlerCreator = delegate { return ctor.Invoke( null ); };

			stateHandlerCreators.Add( eventType, dgStateHandlerCreator );
			return dgStateHandlerCreator;
		}
	}
}
