/*
 * Runs a message loop on its own background thread, and each Cord owns its own dispatcher, queues,
 * catalogs, module manager and chore scheduler. The constructor sets up those parts and creates
 * the thread without starting it. Run registers the Cord with GameSystem.CordPack and starts the
 * thread. Main then stores the Cord in thread-local storage, so the static Current and the helpers
 * resolve to it, and loops: it drains the bridge, fires delayed messages, updates channels,
 * modules, chores and the subclass hook, then sleeps or blocks. Stop posts a StopCall that ends
 * the loop, after which modules are unregistered and every part is cleaned up.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Melvezo {
    public class Cord
    {
        /// <summary>
        /// Set from Bridge.Queue in the constructor. DispatchTo, RequestTo, ReplyTo and Stop post
        /// into it, so other threads can reach this Cord through it.
        /// </summary>
        public MessageBridgeQueue Queue;

        /// <summary>
        /// Used both as the name of the thread-local slot and as the thread's name.
        /// </summary>
        private const string DATASLOT_NAME = "Cord";

        /// <summary>
        /// Milliseconds to sleep after each loop pass while Polling is on. A negative value, such
        /// as the default -1, skips Thread.Sleep, so the loop runs again at once.
        /// </summary>
        public int SleepInterval = -1;

        public Dispatcher Dispatcher = new Dispatcher();
        public DelayedMessageQueue DelayedMessageQueue = new DelayedMessageQueue();
        public MessageBridge Bridge = new MessageBridge();
        public ChannelMaster ChannelMaster = new ChannelMaster();

        public TypeParser TypeParser = new TypeParser();
        public ObjectGroupManager GroupManager = new ObjectGroupManager();
        public TypeCatalog TypeCatalog = new TypeCatalog();
        public PartCatalog PartCatalog = new PartCatalog();
        public ModuleManager ModuleManager = new ModuleManager();
        public RequirementManager RequirementManager = new RequirementManager();

        public ChoreScheduler ChoreScheduler = new ChoreScheduler();
        public ChoreInstructionDepot ChoreInstructionDepot = new ChoreInstructionDepot();


        public class StopCall : MessageBase
        {
            public StopCall()
            {
            }
        }


        /// <summary>
        /// One named slot is shared by every Cord, but each thread holds its own value in it. A
        /// Cord thread stores itself there in AllocateTls, so Current is null on any thread that
        /// never set it.
        /// </summary>
        private static LocalDataStoreSlot slot = Thread.GetNamedDataSlot(DATASLOT_NAME);

        private Thread thread;
        private AutoResetEvent queuedEvent;
        /// <summary>
        /// Set only by Handler(StopCall), which runs on the Cord's thread. IsRunning also reads it,
        /// so a Cord reports not running as soon as the StopCall is handled, even while cleanup is
        /// still under way.
        /// </summary>
        private bool stopCommanded = false;

        private ICordInnerAPI innerApi;


        /// <summary>
        /// Order matters here. innerApi must exist before RequirementManager.Initialize takes it,
        /// the bridge must be initialized before Queue is copied from it, and TypeParser and
        /// Dispatcher are handed to TypeCatalog. The thread is only created here and is started by
        /// Run.
        /// </summary>
        protected Cord()
        {
            InitializeInnerAPI();

            Dispatcher.Initialize();
            Bridge.Initialize(this);
            Queue = Bridge.Queue;
            ChannelMaster.Initialize();
            TypeParser.Initialize();
            GroupManager.Initialize();
            TypeCatalog.Initialize(TypeParser, Dispatcher);
            PartCatalog.Initialize(this);
            ModuleManager.Initialize(false);
            RequirementManager.Initialize(TypeParser, this, innerApi);
            ChoreScheduler.Initialize();

            // Polling starts true, so Main sleeps by SleepInterval instead of blocking in
            // WaitMessage. Only subclasses can turn it off.
            Polling = true;

            thread = new Thread(Main);
            thread.Name = DATASLOT_NAME;
            thread.IsBackground = true;
        }

        public static Cord Current
        {
            get { return Thread.GetData(slot) as Cord; }
        }

        /// <summary>
        /// Valid from construction, because the thread object is created in the constructor before
        /// Run is ever called.
        /// </summary>
        public int Id
        {
            get { return thread.ManagedThreadId; }
        }

        public string Name {
            get;
            private set;
        }

        public ThreadPriority Priority
        {
            get { return thread.Priority; }
            set { thread.Priority = value; }
        }

        public bool Polling
        {
            get;
            protected set;
        }

        public bool IsRunning
        {
            get { return thread.IsAlive && !stopCommanded; }
        }

    #region Message/Request Utility

        /// <summary>
        /// Current is null off a Cord thread. Because GetDispatcher and the other getters are
        /// extension methods that accept a null Cord, these helpers then fall back to GameSystem's
        /// parts instead of throwing.
        /// </summary>
        public static Dispatcher GetCurrentDispatcher()
        {
            return Current.GetDispatcher();
        }

        public static DelayedMessageQueue GetCurrentDelayedQueue()
        {
            return Current.GetDelayedQueue();
        }

        public static MessageBridgeQueue GetCurrentQueue()
        {
            return Current.GetQueue();
        }

        public static MessageBridge GetCurrentBridge()
        {
            return Current.GetBridge();
        }

        public static ChannelMaster GetCurrentChannelMaster()
        {
            return Current.GetChannelMaster();
        }

        /// <summary>
        /// Send a message to the current Cord.
        /// </summary>
        public static bool Dispatch(MessageBase msg, object filter = null)
        {
            return GetCurrentDispatcher().Dispatch(null, msg, filter);
        }

        /// <summary>
        /// Enqueue a delayed message.
        /// </summary>
        public static void DelayedDispatch(float time, MessageBase msg, object filter = null)
        {
            GetCurrentDelayedQueue().EnqueueDispatch(time, null, msg, filter);
        }

        /// <summary>
        /// Enqueue a message to the current Cord with thread safe.
        /// </summary>
        public static void EnqueueDispatch(MessageBase msg, object filter = null)
        {
            GetCurrentQueue().EnqueueDispatch(null, null, msg, filter);
        }

        /// <summary>
        /// Enqueue a message to another Cord.
        /// </summary>
        public static void DispatchTo(Cord cord, MessageBase msg, object filter = null)
        {
            // Goes through the target Cord's queue rather than calling its dispatcher directly, so
            // the caller never touches the target's dispatcher from another thread.
            cord.GetQueue().EnqueueDispatch(null, null, msg, filter);
        }

        /// <summary>
        /// Enqueue a message to another Cord.
        /// </summary>
        public static void DispatchTo(int cordId, MessageBase msg, object filter = null)
        {
            Cord cord;
            // An unknown id is logged and the message is dropped, and the caller gets no return
            // value that reports the failure.
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.QueueTo(): No such Id: " + cordId);
                return;
            }

            DispatchTo(cord, msg, filter);
        }

        public static bool Request<T>(T req, Action<T> replyHandler, object filter = null) where T : RequestBase
        {
            return GetCurrentDispatcher().Request(req, replyHandler, filter);            
        }

         public static bool Request(RequestBase req, object replyAs, object filter = null)
        {
            return GetCurrentDispatcher().Request(req, replyAs, filter);
        }

        public static void EnqueueRequest(RequestBase req, object replyAs, object filter = null)
        {
            GetCurrentQueue().EnqueueRequest(null, req, replyAs, filter);
        }

        /// <summary>
        /// The reply handler is registered on the caller's dispatcher before the request is queued,
        /// so it is already in place when the target answers. The request itself goes to the target
        /// with a null replyAs.
        /// </summary>
        public static void RequestTo<T>(Cord cord, T req, Action<T> replyHandler, object filter = null) where T : RequestBase
        {
            if (replyHandler != null)
            {
                GetCurrentDispatcher().RegisterHandler(replyHandler, req, HandlerPriority.Default, DispatchKind.Reply, true);
            }

            // Reads cord.Queue directly, so a null cord throws here instead of falling back to
            // GameSystem the way GetQueue does.
            cord.Queue.EnqueueRequest(null, req, null, filter);
        }

        public static void RequestTo<T>(int cordId, T req, Action<T> replyHandler, object filter = null) where T : RequestBase
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.RequestTo(): No such Id: " + cordId);
                return;
            }

            RequestTo(cord, req, replyHandler, filter);
        }

        public static void RequestTo(Cord cord, RequestBase req, object replyAs, object filter = null)
        {
            cord.Queue.EnqueueRequest(null, req, replyAs, filter);
        }

        public static void RequestTo(int cordId, RequestBase req, object replyAs, object filter = null)
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.RequestTo(): No such Id: " + cordId);
                return;
            }

            RequestTo(cord, req, replyAs, filter);
        }

        public static bool Reply(RequestBase req)
        {
            return GetCurrentDispatcher().Reply(req);
        }

        public static void EnqueueReply(RequestBase req)
        {
            GetCurrentQueue().EnqueueReply(null, req);
        }

        public static void ReplyTo(Cord cord, RequestBase req)
        {
            cord.Queue.EnqueueReply(null, req);
        }

        public static void ReplyTo(int cordId, RequestBase req)
        {
            Cord cord;
            if (!GameSystem.CordPack.TryGet(cordId, out cord))
            {
                Debug.LogError("CordPack.ReplyTo(): No such Id: " + cordId);
                return;
            }

            ReplyTo(cord, req);
        }
        #endregion

        /// <summary>
        /// Fails without starting the thread if the Cord is already running or if CordPack refuses
        /// to register it. Name is assigned before registration, so it stays set even when
        /// registration then fails.
        /// </summary>
        public bool Run(string name = null)
        {
            if (IsRunning)
            {
                Debug.LogError("Cord.Run(): Already Running: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            Name = name;

            if (!GameSystem.CordPack.Register(this))
            {
                return false;
            }

            thread.Start();

            return true;
        }

        /// <summary>
        /// Returns as soon as the StopCall is queued. The loop ends later on the Cord's own thread,
        /// once the bridge delivers the call to Handler(StopCall).
        /// </summary>
        public bool Stop()
        {
            if (!IsRunning)
            {
                Debug.LogError("Cord.Stop(): It is already stopping: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            Queue.EnqueueDispatch(null, null, new StopCall(), null);

            return true;
        }

        /// <summary>
        /// Everything here runs on the caller's thread. It aborts the Cord thread, then cleans up
        /// with abort set and unregisters from CordPack. The per-module unregistration that Main
        /// performs after a normal stop is skipped.
        /// </summary>
        public bool Abort()
        {
            if (!IsRunning)
            {
                Debug.LogError("CordPack.Stop(): It is already stopping: " + GetType().FullName + " / " + Id + " / " + Name);
                return false;
            }

            thread.Abort();
            Cleanup(true);

            GameSystem.CordPack.Unregister(this);

            return true;
        }

        /// <summary>
        /// Injects the object and hooks its handlers, but does no TypeCatalog.Register, group or
        /// requirement work. UnregisterObject undoes the same steps in reverse order.
        /// </summary>
        public void RegisterObject(object obj, object overrideFilter = null)
        {
            TypeCatalog.Inject(obj);
            PartCatalog.Inject(obj);
            Dispatcher.RegisterMethods(obj, overrideFilter, false);
        }

        public void UnregisterObject(object obj, object overrideFilter = null)
        {
            Dispatcher.UnregisterMethods(obj, overrideFilter, false);
            PartCatalog.Uninject(obj);
            TypeCatalog.Uninject(obj);
        }

        public bool RegisterModule(IModule module, string groupId = null, ModulePriority priority = ModulePriority.Default)
        {
            return RegisterModule(module, groupId, (int)priority);
        }

        /// <summary>
        /// Steps in order: join the group, satisfy requirements, register the type, inject, hook
        /// handlers, and add to ModuleManager with the given priority. If requirements fail, the
        /// group membership is rolled back. An empty groupId skips the join, but RemoveMember is
        /// still called on the failure path.
        /// </summary>
        public bool RegisterModule(IModule module, string groupId, int priority)
        {
            if(!StringExtMethod.IsNullOrEmpty(groupId))
            {
                if (!GroupManager.AddMember(groupId, module))
                {
                    return false;
                }
            }

            if (!RequirementManager.AssureRequirement(module))
            {
                GroupManager.RemoveMember(module);
                return false;
            }

            TypeCatalog.Register(module, null);
            TypeCatalog.Inject(module);
            Dispatcher.RegisterMethods(module, null, false);
            ModuleManager.Add(module, priority);

            return true;
        }

        /// <summary>
        /// Modules created by RequirementManager are refused here. They are released through the
        /// inner API handed to RequirementManager, which calls DoUnregisterModule and so skips this
        /// check.
        /// </summary>
        public bool UnregisterModule(IModule module)
        {
            if (RequirementManager.IsManaged(module))
            {
                Debug.LogErrorFormat("GameSystem.UnregisterModule(): {0} is craeted by Requirement. You shouldn't unregister manually. ", module.GetType().FullName);
                return false;
            }

            return DoUnregisterModule(module);
        }

        public bool UnregisterModule<T>() where T : class, IModule
        {
            var resolved = FindModule<T>();
            if(resolved == null)
            {
                return false;
            }

            return UnregisterModule(resolved);
        }

        /// <summary>
        /// With includeTopGroup set, each group returned by GetTopmostGroupList(groupId) is emptied
        /// by a call with the flag off. If that list is null, nothing happens.
        /// </summary>
        public void UnregisterModuleGroup(string groupId, bool includeTopGroup = false)
        {
            if(includeTopGroup)
            {
                List<ObjectGroupManager.Group> list = GroupManager.GetTopmostGroupList(groupId);
                if (list == null)
                {
                    return;
                }

                foreach (var group in list)
                {
                    UnregisterModuleGroup(group.Id);
                }
            }
            else
            {
                ObjectGroupManager.Group group = GroupManager.FindGroup(groupId);
                // Each pass relies on UnregisterModule taking the last member out of the group; if
                // it refuses a member, the loop stops there.
                while (0 < group.Members.Count)
                {
                    var module = group.Members.LastElement();
                    if (!UnregisterModule(module as IModule))
                    {
                        break;
                    }
                }
            }
        }

        public TModule FindModule<TModule>() where TModule : class, IModule
        {
            return ModuleManager.Find<TModule>();
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnCleanup()
        {
        }

        protected virtual void Update()
        {
        }

        [Handler]
        private void Handler(StopCall msg)
        {
            stopCommanded = true;
        }

        /// <summary>
        /// The thread-local slot is set first so that Current already resolves while system modules
        /// are installed and while OnInitialize runs.
        /// </summary>
        private void Main()
        {
            AllocateTls();

            InstallSystemModules();

            OnInitialize();

            // Hooks the Cord's own [Handler] methods, including Handler(StopCall). Stop relies on
            // this, because without it a queued StopCall would never set stopCommanded.
            Dispatcher.RegisterMethods(this, null, false);

            for(;;)
            {
                Bridge.Update();

                // Checked right after the bridge update, where a queued StopCall is handled, so
                // delayed messages and updates do not run during the stopping pass.
                if (stopCommanded)
                {
                    break;
                }

                DelayedMessageQueue.DispatchAll(Dispatcher);

                // Checked again because a delayed message can also be a StopCall.
                if (stopCommanded)
                {
                    break;
                }

                ChannelMaster.Update();
                ModuleManager.Update();
                ChoreScheduler.Service();

                Update();

                if (Polling)
                {
                    if (0 <= SleepInterval)
                    {
                        Thread.Sleep(SleepInterval);
                    }
                    continue;
                }

                // Reached only when Polling is off. The thread blocks here until a message is
                // queued.
                WaitMessage();
            }

            // After the loop: leave CordPack, unregister modules, unhook this Cord's own handlers,
            // clean up the parts, and release the thread-local slot last so Current still works
            // inside OnCleanup.
            GameSystem.CordPack.Unregister(this);

            UnregisterAllModules();
            Dispatcher.UnregisterMethods(this, null, false);

            Cleanup();

            ReleaseTls();
        }

        private void InstallSystemModules()
        {
            BuiltinModuleGroup.Initialize(GroupManager);
            // Both system modules join group SUF.System, so the first pass of UnregisterAllModules
            // skips them and the group pass removes them.
            RegisterModule(new DPCModule(), "SUF.System");
            RegisterModule(new CordManageModule(), "SUF.System");
        }

        /// <summary>
        /// The event is created on the first wait and starts signalled, so the first WaitQueueEvent
        /// call can return without blocking. After that, the queue holds the event through
        /// SetQueueEvent.
        /// </summary>
        private void WaitMessage()
        {
            if(queuedEvent == null)
            {
                queuedEvent = new AutoResetEvent(true);
                Queue.SetQueueEvent(queuedEvent);
            }
            Queue.WaitQueueEvent(-1);
        }

        private void AllocateTls()
        {
            Thread.SetData(slot, this);
        }

        private void ReleaseTls()
        {
            Thread.SetData(slot, null);
        }

        private void ReleaseQueuedEvent()
        {
            // The event is detached from the queue before it is closed.
            if(queuedEvent != null)
            {
                Queue.SetQueueEvent(null);
                queuedEvent.Close();
                queuedEvent = null;
            }
        }

        private void InitializeInnerAPI()
        {
            innerApi = new InnerAPI() { Cord = this };
        }

        /// <summary>
        /// Reverses RegisterModule: group, manager, handlers, injection, type registration, and
        /// finally release of requirements. If GroupManager or ModuleManager refuses, the method
        /// stops and leaves the later steps undone.
        /// </summary>
        private bool DoUnregisterModule(IModule module)
        {
            if (!GroupManager.RemoveMember(module))
            {
                return false;
            }

            if (!ModuleManager.Remove(module))
            {
                return false;
            }

            Dispatcher.UnregisterMethods(module, null, false);
            TypeCatalog.Uninject(module);
            TypeCatalog.Unregister(module, null);
            RequirementManager.ReleaseRequirement(module);

            return true;
        }

        /// <summary>
        /// Two passes. The first walks Modules backward and unregisters each module that is neither
        /// grouped nor requirement-managed, skipping entries already marked WaitToRemove. Walking
        /// backward means a removal from Modules during the loop would not shift the entries still
        /// to visit. The second pass empties every topmost group.
        /// </summary>
        private void UnregisterAllModules()
        {
            for(int i = ModuleManager.Modules.Count-1; 0 <= i; --i)
            {
                ModuleManager.ModuleInfo info = ModuleManager.Modules[i];
                if (info.WaitToRemove)
                {
                    continue;
                }

                if(!GroupManager.IsAdded(info.Module) && !RequirementManager.IsManaged(info.Module))
                {
                    UnregisterModule(info.Module);
                }
            }

            foreach (var topmost in GroupManager.GetTopmostGroupList())
            {
                UnregisterModuleGroup(topmost.Id);
            }
        }

        /// <summary>
        /// OnCleanup runs first, while every part is still live. The parts are then cleaned in the
        /// reverse of their construction order, with the delayed queue cleared just before the
        /// dispatcher.
        /// </summary>
        private void Cleanup(bool abort=false)
        {
            OnCleanup();

            ChoreScheduler.Cleanup();
            RequirementManager.Cleanup(false);
            ModuleManager.Cleanup(abort);
            PartCatalog.Cleanup();
            TypeCatalog.Cleanup();
            GroupManager.Cleanup();
            TypeParser.Cleanup();
            ChannelMaster.Cleanup();
            Bridge.Cleanup();
            DelayedMessageQueue.Clear();
            Dispatcher.Cleanup();

            ReleaseQueuedEvent();

            innerApi = null;
        }


        /// <summary>
        /// Gives RequirementManager a way to unregister the modules it manages without hitting the
        /// IsManaged refusal in UnregisterModule.
        /// </summary>
        private class InnerAPI : ICordInnerAPI
        {
            public Cord Cord;

            public bool UnregisterModule(IModule module)
            {
                return Cord.DoUnregisterModule(module);
            }
        }

    }

    /// <summary>
    /// Each getter maps a null Cord to the matching GameSystem part, so code running off a Cord
    /// thread, where Current is null, uses the global system instead.
    /// </summary>
    public static class CordExtMethod
    {
        public static Dispatcher GetDispatcher(this Cord cord)
        {
            return cord == null ? GameSystem.Dispatcher : cord.Dispatcher;
        }

        public static DelayedMessageQueue GetDelayedQueue(this Cord cord)
        {
            return cord == null ? GameSystem.DelayedMessageQueue : cord.DelayedMessageQueue;
        }

        public static MessageBridgeQueue GetQueue(this Cord cord)
        {
            return cord == null ? GameSystem.Queue : cord.Queue;
        }

        public static MessageBridge GetBridge(this Cord cord)
        {
            return cord == null ? GameSystem.Bridge : cord.Bridge;
        }

        public static ChoreScheduler GetChoreScheduler(this Cord cord)
        {
            return cord == null ? GameSystem.ChoreScheduler : cord.ChoreScheduler;
        }

        public static ChoreInstructionDepot GetChoreInstuctionDepot(this Cord cord)
        {
            return cord == null ? GameSystem.ChoreInstructionDepot : cord.ChoreInstructionDepot;
        }

        public static ModuleManager GetModuleManager(this Cord cord)
        {
            return cord == null ? GameSystem.ModuleManager : cord.ModuleManager;
        }

        public static ChannelMaster GetChannelMaster(this Cord cord)
        {
            return cord == null ? GameSystem.ChannelMaster : cord.ChannelMaster;
        }

        public static bool ExtendedRegisterModule(this Cord cord, IModule module, string groupId, int priority)
        {
            return cord == null ? GameSystem.RegisterModule(module, groupId, priority) : cord.RegisterModule(module, groupId, priority);
        }

        public static bool ExtendedUnregisterModule(this Cord cord, IModule module)
        {
            return cord == null ? GameSystem.UnregisterModule(module) : cord.UnregisterModule(module);
        }
    }
}
