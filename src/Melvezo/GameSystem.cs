/*
 * Holds the game's shared subsystems as static singletons, starts them in a fixed order in
 * Initialize and stops them roughly in reverse in Cleanup, with IsInitialized guarding against a
 * repeated start or stop. Objects and modules register through this class: their requirements are
 * assured, dependencies are injected, and handler methods go to the Dispatcher (modules also go to
 * the command manager, the ModuleManager and optionally a group). Unregistering undoes these steps
 * in reverse order. The messaging methods forward to the Dispatcher, the DelayedMessageQueue or
 * the bridge queue. The lifecycle methods near the end drive the subsystems in a set order and do
 * not check IsInitialized.
 */
using Channel;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Melvezo {
	public class GameSystem {
		/// <summary>
		/// Dispatched at the end of Initialize, after IsInitialized is true and InitHook has run,
		/// so receivers can use every subsystem.
		/// </summary>
		public class Initialized : MessageBase {
		}
		/// <summary>
		/// Dispatched first in Cleanup, before any module or subsystem is torn down, so receivers
		/// can still send messages and look up modules.
		/// </summary>
		public class CleaningUp : MessageBase {
		}

		public class PostInjected : MessageBase {
			public System.Type Type;
			public object Name;
			public object Instance;
			public string VariableName;
		}
		
		/// <summary>
		/// These instances are created once and never replaced; Cleanup only cleans or clears them,
		/// so a later Initialize reuses the same objects.
		/// </summary>
		public static ConfigVariables       Config                  = new ConfigVariables();
		public static Pool                  Pool                    = new Pool();
		public static SyncPool              SyncPool                = new SyncPool();
		public static IdKeyGenerator        KeyGen                  = new IdKeyGenerator( 0 );
		public static SharedExecution       SharedExecution         = new SharedExecution();
		public static CordPack              CordPack                = new CordPack();
		public static Dispatcher            Dispatcher              = new Dispatcher();
		public static DispatcherThreadPool  DispatcherThreadPool    = new DispatcherThreadPool();
		public static DelayedMessageQueue   DelayedMessageQueue     = new DelayedMessageQueue();
		public static MessageBridge         Bridge                  = new MessageBridge();
		public static MessageSerializer     MessageSerializer       = new MessageSerializer();
		public static PacketPool            PacketPool              = new PacketPool(0);
		public static ChannelMaster         ChannelMaster           = new ChannelMaster();
		public static AssemblyCatalog       AssemblyCatalog         = new AssemblyCatalog();
		public static TypeParser            TypeParser              = new TypeParser();
		public static ObjectGroupManager    GroupManager            = new ObjectGroupManager();
		public static TypeCatalog           TypeCatalog             = new TypeCatalog();
		public static PartCatalog           PartCatalog             = new PartCatalog();
		public static ModuleManager         ModuleManager           = new ModuleManager();
		public static RequirementManager    RequirementManager      = new RequirementManager();
		public static ChoreScheduler        ChoreScheduler          = new ChoreScheduler();
		public static ChoreInstructionDepot ChoreInstructionDepot   = new ChoreInstructionDepot();
		public static RuntimeAssembly       RuntimeAssembly         = new RuntimeAssembly();
		/// <summary>
		/// Copies the reference Backbone.Logger holds when this class is initialized;
		/// Backbone.Initialize runs later and does not reassign this field.
		/// </summary>
		public static Logger                Logger                  = Backbone.Logger;
		public static Watcher               Watcher                 = new Watcher();
		public static DevCommandManager     CommandManager          = new DevCommandManager();
        public static LateDestroyer         LateDestroyer           = new LateDestroyer();

		/// <summary>
		/// Set from Bridge.Queue during Initialize and null before that, so the Enqueue methods
		/// need Initialize to have run.
		/// </summary>
		public static MessageBridgeQueue Queue;
        /// <summary>
        /// Cleanup drops this reference but nothing here assigns it.
        /// </summary>
        public static MonoBehaviour      CoroutineProcessor;
        /// <summary>
        /// InitHook runs after IsInitialized becomes true and before the Initialized message;
        /// CleanHook runs after CleaningUp is dispatched and before any module is unregistered.
        /// </summary>
        public static System.Action      InitHook;
        public static System.Action      CleanHook;

        public static bool   IsInitialized { get; private set; }

        #region SystemManagement

        //	- .NETの仕様として、staticなフィールドの初期化順序はランダムであるようだ
		//	- WebPlayerのように、AssemblyCSharpがFirstpassより先に初期化されてしまう場合が(たまに)ある
        //	- そのため、staticな初期化およびデストラクタは使わず、GameSystemの初期化・クリーンアップ関数内でインスタンスの初期化および終了処理を行う
        public static bool Initialize()
        {
            // A second call changes nothing and reports false.
            if ( IsInitialized ) {
                return false;
            }

            // Backbone starts first and is cleaned up last, bracketing every other subsystem.
            Backbone.Initialize();
			// innerApi must exist before RequirementManager.Initialize receives it below.
			InitializeInnerAPI();
			DispatcherRegistry.Initialize();
			SharedExecution.Initialize();
			CordPack.Initialize();
			Dispatcher.Initialize();
			DispatcherThreadPool.Initialize();
            Bridge.Initialize();
            // Read only after Bridge.Initialize, so the field holds whatever queue the initialized
            // bridge exposes.
            Queue = Bridge.Queue;
            MessageSerializer.Initialize();
            ChannelMaster.Initialize();
			TypeParser.Initialize();
			GroupManager.Initialize();
            // TypeCatalog receives TypeParser and Dispatcher, so both must already be initialized.
            TypeCatalog.Initialize( TypeParser, Dispatcher );
			PartCatalog.Initialize();
			ModuleManager.Initialize( DecideProfilerUsage() );
			// The inner API lets the requirement manager remove modules through
			// DoUnregisterModule, which skips the IsManaged refusal in UnregisterModule.
			RequirementManager.Initialize( TypeParser, null, innerApi );
			ChoreScheduler.Initialize();
            InitializeLogOutput();
			Watcher.Initialize();
			CommandManager.Initialize();
			LateDestroyer.Initialize();

			// Runs after every subsystem is up, because RegisterModule uses GroupManager,
			// RequirementManager, TypeCatalog, Dispatcher, CommandManager and ModuleManager.
			InstallSystemModules();

			// Set after the system modules are in and before the hook and the message, so their
			// handlers already see true.
			IsInitialized = true;
			InvokeInitHook();
            new GameSystem.Initialized().Dispatch();
            return true;
        }
		
		// Application.Quitからも呼ばれる
        // 終了処理は注意が必要
        //	- 静的なインスタンスが複数のオブジェクトから参照されていると、 ObjectDisposedException が呼ばれることがある
        //	- 参照を残して静的なインスタンスを誤って削除しないように、値型以外は参照を破棄することを推奨する
        public static void Cleanup()
        {
            // Does nothing unless Initialize has succeeded, so a second call is harmless.
            if ( !IsInitialized ) {
                return;
            }

            new CleaningUp().Dispatch();
			InvokeCleanHook();
            // True also unregisters the SUF.System group and releases resident modules, which the
            // public UnregisterAllModules keeps.
            UnregisterAllModules( true );
			MaterialEx.Cleanup();
			PrefabPool.Cleanup();
            LateDestroyer.Cleanup();
            CommandManager.Cleanup();
			Watcher.Cleanup();
            CleanupLogOutput();
			RuntimeAssembly.Cleanup();
			ChoreScheduler.Cleanup();
            CoroutineProcessor = null;
            RequirementManager.Cleanup( true );
			ModuleManager.Cleanup( false );
			PartCatalog.Cleanup();
			TypeCatalog.Cleanup();
			GroupManager.Cleanup();
			TypeParser.Cleanup();
			AssemblyCatalog.Clear();
			ChannelMaster.Cleanup();
			PacketPool.Clear();
            MessageSerializer.Cleanup();
            Bridge.Cleanup();
			DelayedMessageQueue.Clear();
            // The editor passes 100 and a player build passes 0.
            DispatcherThreadPool.Cleanup( UnityEngine.Application.isEditor ? 100 : 0 );
            Dispatcher.Cleanup();
            CordPack.Cleanup( 100, false );
            SharedExecution.Cleanup( 0.2f );
            DispatcherRegistry.Cleanup();
			// Cleared here and re-created by the next Initialize.
			innerApi = null;

			// These three are only cleared, never initialized by this class, so configuration
			// values set before Cleanup are gone afterwards.
			SyncPool.Clear();
			Pool.Clear();
			Config.Clear();

			Backbone.Cleanup();

			// Clearing the flag lets Initialize run again.
			IsInitialized = false;
        }

        public static bool IsConfigOn( string key )
        {
            // A missing or unparsable key yields false, since false is passed as the default.
            return Config.GetBool( key, false );
        }
        public static bool IsConfigOn( string key, bool defaultValue )
        {
            return Config.GetBool( key, defaultValue );
        }
        public static bool IsConfigCase( string key, string value )
        {
            // Compared with ==, so for strings this is an exact, case-sensitive match.
            return (Config[key] == value);
        }

        #endregion



		#region Object Registeration



		/// <summary>
		/// Returns silently without registering when the requirement cannot be assured. Injection
		/// happens before handler registration, so fields are filled when the first message
		/// arrives.
		/// </summary>
		public static void RegisterObject( object obj, object overrideFilter = null )
		{
			if ( !RequirementManager.AssureRequirement( obj ) ) {
				return;
			}

			Inject( obj );
			Dispatcher.RegisterMethods( obj, overrideFilter );
		}

		/// <summary>
		/// After Cleanup it only logs a warning. Otherwise it reverses RegisterObject: handlers
		/// first, then injected values, then the requirement.
		/// </summary>
		public static void UnregisterObject( object obj, object overrideFilter = null )
		{
			if ( !IsInitialized ) {
				Debug.LogWarning( "GameSystem.UnregisterObject(): Object unregistering happens after GameSystem cleaned up" );
				return;
			}

			Dispatcher.UnregisterMethods( obj, overrideFilter );
			Uninject( obj );
			RequirementManager.ReleaseRequirement( obj );
		}

		public static void Inject( object obj )
		{
			// Order is TypeCatalog, AssetInjector, PartCatalog; Uninject runs them in reverse.
			TypeCatalog.Inject( obj );
			AssetInjector.Inject( obj );
			PartCatalog.Inject( obj );
		}

		public static void Uninject( object obj )
		{
			PartCatalog.Uninject( obj );
			AssetInjector.Uninject( obj );
			TypeCatalog.Uninject( obj );
		}

		#endregion



		#region Module Registeration



		public static bool RegisterModule( IModule module, string groupId = null, ModulePriority priority = ModulePriority.Default )
		{
			// Casts the enum to int for the overload below.
			return RegisterModule( module, groupId, (int)priority );
		}

		/// <summary>
		/// Steps: join the group, assure requirements, register the type, inject, register handlers
		/// and commands, and finally add to the ModuleManager with its priority. A failed group
		/// join returns false with nothing changed. A failed requirement removes the module from
		/// its group again before returning false.
		/// </summary>
		public static bool RegisterModule( IModule module, string groupId, int priority )
		{
			// * ModuleRequirementで生成されて、すでに登録されているモジュールを、改めて登録する作法(ReleaseModule→RegisterModule)について
			//		ReleaseModule⇒RegisterModuleで、"module unregistered" になるタイミングが Dispatcher ⇒ Request ⇒ Reply の途中で挟まれるケースが出てしまうため、
			//		その順番になっていたら、Requestの方を、あとから来たRegisterModuleで登録された方ではなく、
			//		requirement側の「生成しなおしたモジュール」のほうに向けないといけない

			if ( !groupId.IsNullOrEmpty() ) {
				if ( !GroupManager.AddMember( groupId, module ) ) {
					return false;
				}
			}

			if ( !RequirementManager.AssureRequirement( module ) ) {
				GroupManager.RemoveMember( module );
				return false;
			}

			TypeCatalog.Register( module );
			Inject( module );
			Dispatcher.RegisterMethods( module );
			CommandManager.RegisterMethods( module );
			ModuleManager.Add( module, priority );

			return true;
		}

		public static bool UnregisterModule( IModule module )
		{
			// Modules created by requirements are refused here and must go through ReleaseModule
			// instead.
			if ( RequirementManager.IsManaged( module ) ) {
				Debug.LogErrorFormat( "GameSystem.UnregisterModule(): {0} is craeted by Requirement. You shouldn't unregister manually. ", module.GetType().FullName );
				return false;
			}

			return DoUnregisterModule( module );
		}

		public static bool UnregisterModule<T>() where T : class, IModule
		{
			// Returns false when no such module is registered.
			var module = FindModule<T>();
			if ( module == null ) {
				return false;
			}
			return UnregisterModule( module );
		}

		public static void UnregisterModuleGroup( string groupId, bool includeTopGroup = false )
		{
			// Each topmost group returned for groupId is unregistered by a recursive call with
			// includeTopGroup false.
			if ( includeTopGroup ) {
				foreach ( var group in GroupManager.GetTopmostGroupList( groupId ) ) {
					UnregisterModuleGroup( group.Id );
				}
			} else {
				var group = GroupManager.FindGroup( groupId );
				// Removes from the last member until the list is empty. If UnregisterModule
				// refuses a member, for example a requirement-managed one, the loop stops there.
				while ( 0 < group.Members.Count ) {
					var member = group.Members.LastElement() as IModule;
					if ( !UnregisterModule( member ) ) {
						break;
					}
				}
			}
		}

		public static void UnregisterAllModules()
		{
			// Keeps the SUF.System group and resident modules.
			UnregisterAllModules( false );
		}

		public static TModule FindModule<TModule>() where TModule : class, IModule
		{
			return ModuleManager.Find<TModule>();
		}


		public static IModule FindModule( string moduleTypeName )
		{
			return ModuleManager.Find( moduleTypeName );
		}

		/// <summary>
		/// AssureType creates and registers the module if needed. Marking it resident keeps it
		/// until SetModuleNonresident is called or Cleanup releases all residents. Returns the
		/// instance the ModuleManager holds.
		/// </summary>
		public static TModule RequireModule<TModule>( bool isResident = false ) where TModule : class, IModule, new()
		{
			var type = typeof( TModule );
			if ( !RequirementManager.AssureType( type ) ) {
				Debug.LogError( "GameSystem.RequireModule(): Unable to create module:  " + typeof( TModule ).FullName );
				return null;
			}

			if ( isResident ) {
				RequirementManager.SetResident( type, true );
			}
			return ModuleManager.Find<TModule>();
		}

		public static void ReleaseModule<TModule>() where TModule : class, IModule
		{
			RequirementManager.ReleaseType( typeof( TModule ) );
		}

		public static void SetModuleNonresident<TModule>() where TModule : class, IModule
		{
			RequirementManager.SetResident( typeof( TModule ), false );
		}
		
		/// <summary>
		/// Creates and registers a module only when none of that type is found. The new instance is
		/// returned whatever RegisterModule reports.
		/// </summary>
		public static TModule FindOrNewModule<TModule>( string groupId = null ) where TModule : class, IModule, new()
		{
			var module = ModuleManager.Find<TModule>();
			if ( module == null ) {
				module = new TModule();
				RegisterModule( module, groupId );
			}
			return module;
		}

		public static IModule DynamicRegisterModule( string name, string groupId = null, ModulePriority priority = ModulePriority.Default )
		{
			return DynamicRegisterModule<IModule>( name, groupId, priority );
		}

		/// <summary>
		/// In the editor the runtime assembly catalog is tried first and AssemblyCatalog is the
		/// fallback; a player build uses AssemblyCatalog only. Logs and returns null when neither
		/// can create the named type.
		/// </summary>
		public static T DynamicRegisterModule<T>( string name, string groupId = null, ModulePriority priority = ModulePriority.Default ) where T : class, IModule
		{
			T module = null;
			if ( UnityEngine.Application.isEditor ) {
				module = RuntimeAssembly.Catalog.Create<T>( name );
			}
			if ( module == null ) {
				module = AssemblyCatalog.Create<T>( name );
			}
			if ( module == null ) {
				Debug.LogError( "GameSystem.DynamicRegisterModule(): Can't find the module: " + typeof( T ).Name + " / " + name );
				return null;
			}

			RegisterModule( module, null, (int)priority );
			return module;
		}

		/// <summary>
		/// The result reflects only whether the module was found; UnregisterModule's own result is
		/// not checked.
		/// </summary>
		public static bool DynamicUnregisterModule( string moduleTypeName )
		{
			var module = ModuleManager.Find( moduleTypeName );
			if ( module == null ) {
				Debug.LogError( "GameSystem.DynamicUnregisterModule(): Can't find the module: " + moduleTypeName );
				return false;
			}

			UnregisterModule( module );
			return true;
		}

		
		/// <summary>
		/// Finds the DomainModule&lt;TDomain&gt; registered with the ModuleManager and returns its
		/// Domain, or null when none is registered.
		/// </summary>
		public static TDomain FindDomain<TDomain>() where TDomain : Domain
		{
			var moduleGroup = ModuleManager.Find<DomainModule<TDomain>>();
			if ( moduleGroup == null ) {
				return null;
			}
			return moduleGroup.Domain;
		}

		#endregion



        #region Message

		
		public static bool Dispatch( MessageBase msg, object filter = null )
		{
			// Dispatch passes a null receiver, and DispatchTo passes the given receiver to the
			// same Dispatcher call.
			return Dispatcher.Dispatch( null, msg, filter );
		}
		public static bool DispatchTo( object receiver, MessageBase msg, object filter = null )
		{
			return Dispatcher.Dispatch( receiver, msg, filter );
		}


		public static bool Query( QueryBase query, object filter = null )
		{
			return Dispatcher.Query( null, query, filter );
		}

		public static bool QueryTo( object receiver, QueryBase query, object filter = null )
		{
			return Dispatcher.Query( receiver, query, filter );
		}


		/// <summary>
		/// One overload sends replies to a typed callback and the other to a replyAs object; both
		/// return the Dispatcher's result.
		/// </summary>
		public static bool Request<T>( T req, Action<T> replyHandler, object filter = null ) where T : RequestBase
		{
			return Dispatcher.Request( req, replyHandler, filter );
		}
		public static bool Request( RequestBase req, object replyAs, object filter = null )
		{
			return Dispatcher.Request( req, replyAs, filter );
		}

		public static bool Reply( RequestBase req )
		{
			return Dispatcher.Reply( req );
		}


		/// <summary>
		/// The float overloads take a relative delay and the DateTime overloads an absolute target
		/// time. All queue with a null receiver, and Update drains the queue through the
		/// Dispatcher.
		/// </summary>
		public static void DelayedDispatch( float delay, MessageBase msg, object filter = null )
		{
			DelayedMessageQueue.EnqueueDispatch( delay, null, msg, filter );
		}

		public static void DelayedRequest<T>( float delay, T req, Action<T> replyHandler, object filter = null ) where T : RequestBase
		{
			DelayedMessageQueue.EnqueueRequestWithHandler( delay, null, req, replyHandler, filter );
		}
		public static void DelayedRequest( float delay, RequestBase req, object replyAs, object filter = null )
		{
			DelayedMessageQueue.EnqueueRequest( delay, null, req, replyAs, filter );
		}

		public static void DelayedReply( float delay, RequestBase req )
		{
			DelayedMessageQueue.EnqueueReply( delay, req );
		}

		public static void DelayedDispatch( DateTime targetTime, MessageBase msg, object filter = null )
		{
			DelayedMessageQueue.EnqueueDispatch( targetTime, null, msg, filter );
		}

		public static void DelayedRequest<T>( DateTime targetTime, T req, Action<T> replyHandler, object filter = null ) where T : RequestBase
		{
			DelayedMessageQueue.EnqueueRequestWithHandler( targetTime, null, req, replyHandler, filter );
		}
		public static void DelayedRequest( DateTime targetTime, RequestBase req, object replyAs, object filter = null )
		{
			DelayedMessageQueue.EnqueueRequest( targetTime, null, req, replyAs, filter );
		}

		public static void DelayedReply( DateTime targetTime, RequestBase req )
		{
			DelayedMessageQueue.EnqueueReply( targetTime, req );
		}


		
		public static void EnqueueDispatch( MessageBase msg, object filter = null )
		{
			// Goes through the bridge queue, which Bridge.Update processes early in Update.
			Queue.EnqueueDispatch( null, null, msg, filter );
		}
		public static void EnqueueRequest( RequestBase req, object replyAs, object filter = null )
		{
			Queue.EnqueueRequest( null, req, replyAs, filter );
		}
		public static void EnqueueReply( RequestBase reply )
		{
			Queue.EnqueueReply( null, reply );
		}

        #endregion



		public static void LateDestroy( ILateDestroyed gameObj )
		{
			// LateDestroyer.Update runs first in every Update, before channels and messages are
			// processed.
			LateDestroyer.Register( gameObj );
		}


        // lifecycles
        public static void Update()
        {
			LateDestroyer.Update();
			BeginProfile( "ChannelMaster.Update()" );
            ChannelMaster.Update();
            EndProfile();
			BeginProfile( "Bridge.Update()" );
            Bridge.Update();
            EndProfile();
			BeginProfile( "DelayedMessageQueue.DispatchAll()" );
            DelayedMessageQueue.DispatchAll( Dispatcher );
            EndProfile();
			BeginProfile( "ChoreScheduler.PreUpdate()" );
            ChoreScheduler.PreUpdate();
			EndProfile();
			ModuleManager.Update(); // ここからはChoreListに並んでいるプレゼンテーション用オブジェクトが動く
        }

        /// <summary>
        /// Fixed-step work is split: modules run in BeginFixedUpdate and the chore scheduler in
        /// EndFixedUpdate.
        /// </summary>
        public static void BeginFixedUpdate()
        {
            ModuleManager.FixedUpdate();
        }

        public static void EndFixedUpdate()
        {
            ChoreScheduler.FixedUpdate();
        }

        public static void LastUpdate()
        {
            // Modules' LastUpdate runs before the chore scheduler's Update.
            ModuleManager.LastUpdate();
            ChoreScheduler.Update();
        }

        public static void LateUpdate()
        {
            ModuleManager.LateUpdate();
			// Watcher updates after every module's LateUpdate.
			Watcher.Update();
        }

        public static void EndFrame()
        {
            ChoreScheduler.EndFrame();
        }

        public static void OnDisplaying()
        {
            ChoreScheduler.OnDisplaying();
        }


#region FlowControl Message handling
		/// <summary>
		/// Both hooks may be null and are skipped then.
		/// </summary>
		private static void InvokeInitHook()
		{
			if ( InitHook != null ) {
				InitHook();
			}
		}
		private static void InvokeCleanHook()
		{
			if ( CleanHook != null ) {
				CleanHook();
			}
		}
		
		private static void InitializeLogOutput()
        {
            UnityLogOutput.Register();
            // Unity may invoke this threaded callback from any thread that logs, so Logger.Log may
            // be called concurrently.
            Application.logMessageReceivedThreaded += UnityLogCallback;
        }
		private static void CleanupLogOutput()
        {
            Application.logMessageReceivedThreaded -= UnityLogCallback;
        }
        
        /// <summary>
        /// Maps Unity log types to LogKind: Assert and Error become Error, Warning becomes Warning,
        /// Exception becomes Exception, and Log or any other value becomes Info.
        /// </summary>
        private static void UnityLogCallback( string condition, string stacktrace, LogType type )
        {
            switch ( type ) {
            case LogType.Assert:
            case LogType.Error:
                Logger.Log( LogSource.Unity, LogKind.Error, null, condition, stacktrace );
                break;

            case LogType.Warning:
                Logger.Log( LogSource.Unity, LogKind.Warning, null, condition, stacktrace );
                break;

            case LogType.Log:
            default:
                Logger.Log( LogSource.Unity, LogKind.Info, null, condition, stacktrace );
                break;

            case LogType.Exception:
                Logger.Log( LogSource.Unity, LogKind.Exception, null, condition, stacktrace );
                break;
            }
        }
        
#endregion



        
        private static ICordInnerAPI innerApi;

		/// <summary>
		/// Gives the requirement manager a path to DoUnregisterModule without the public IsManaged
		/// refusal.
		/// </summary>
		private class InnerAPI : ICordInnerAPI
		{
			bool ICordInnerAPI.UnregisterModule( IModule module )
			{
				return GameSystem.DoUnregisterModule( module );
			}
		}

        private static void InitializeInnerAPI()
        {
			innerApi = new InnerAPI();
        }
		/// <summary>
		/// The DPCModule joins the SUF.System group, which the public UnregisterAllModules leaves
		/// in place.
		/// </summary>
		private static void InstallSystemModules()
		{
			BuiltinModuleGroup.Initialize( GroupManager );
			RegisterModule( new DPCModule(), "SUF.System" );
		}

        // 実際に登録解除を行う。Requirementが管理している、Module間の依存関係から解放されているものからunregisterすることをAPIの建前的には求めるが、こちら側では実際のところ関知しない
		private static bool DoUnregisterModule( IModule module )
		{
			if ( !GroupManager.RemoveMember( module ) ) {
				return false;
			}
			
			if ( !ModuleManager.Remove( module ) ) {
				return false;
			}
			CommandManager.UnregisterMethods( module );
			Dispatcher.UnregisterMethods( module );
			Uninject( module );
			TypeCatalog.Unregister( module );
			RequirementManager.ReleaseRequirement( module );

			return true;
		}

		/// <summary>
		/// Walks backwards so indices not yet visited stay valid if entries leave the list. It
		/// skips modules awaiting removal, grouped modules (handled per group afterwards) and
		/// requirement-managed ones.
		/// </summary>
		private static void UnregisterAllModules( bool includeSystemModule )
        {
			for ( var i = ModuleManager.Modules.Count-1; 0 <= i; i-- ) {
				var info = ModuleManager.Modules[i];
				if ( info.WaitToRemove ) {
					continue;
				}
				if ( GroupManager.IsAdded( info.Module ) ) {
					continue;
				}
				if ( RequirementManager.IsManaged( info.Module ) ) {
					continue;
				}
                UnregisterModule( info.Module );
            }

			foreach ( var group in GroupManager.GetTopmostGroupList() ) {
				if ( !includeSystemModule && group.Id == "SUF.System" ) {
					continue;
				}
				UnregisterModuleGroup( group.Id );
			}
			// Resident and auto-resident modules are released only in the full shutdown.
			if ( includeSystemModule ) {
				RequirementManager.ReleaseAllAutoResidents();
				RequirementManager.ReleaseAllResidents();
			}
        }


        [Conditional("SUF_DEBUG")] // 高頻度で呼び出されるのでDebug時のみ
        private static void DebugCheckObjectValidity( object obj )
        {
            var module = obj as IModule;
            if ( module != null ) {
                throw new Exception( "GameSystem.Register/UnregisterObject(): Should not be used with Module: " + obj.GetType().FullName );
            }
        }

        private static void BeginProfile( string name )
        {
            if ( ModuleManager.UseProfiler ) {
            }
        }
        private static void EndProfile()
        {
            if ( ModuleManager.UseProfiler ) {
            }
        }
        

		private static bool DecideProfilerUsage()
		{
			// Always true, so ModuleManager.Initialize always receives true.
			return true;            
		}

    }
}
