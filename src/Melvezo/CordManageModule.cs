/*
 * Lets code register modules, unregister modules and clear module groups on a Cord by sending
 * messages. Each handler forwards to the Cord captured when this module was registered.
 */
namespace Melvezo
{
	public class CordManageModule : Module
	{
		public class RegisterModuleCall : MessageBase
		{
			public IModule Module;
			public string GroupId;
			public int Priority = 3000;
		}

		public class UnregisterModuleCall : MessageBase
		{
			public IModule Module;
			public System.Type ModuleType;
		}

		public class UnregisterModuleGroupCall : MessageBase
		{
			public string GroupId;
		}

		private Cord curCord;

		public override void OnRegistered()
		{
			// Taken from Current, so this module must be registered on its Cord's own thread, as
			// InstallSystemModules does.
			curCord = Cord.Current;
		}

		[Handler]
		private void Handler(RegisterModuleCall call)
		{
			curCord.RegisterModule(call.Module, call.GroupId, call.Priority);
		}

		[Handler]
		private void Handler(UnregisterModuleCall call)
		{
			// An explicit Module takes precedence. Only when it is null is ModuleType looked up
			// through ModuleManager.
			IModule module = call.Module ?? curCord.ModuleManager.Find(call.ModuleType);
			curCord.UnregisterModule(module);
		}

		[Handler]
		private void Handler(UnregisterModuleGroupCall call)
		{
			curCord.UnregisterModuleGroup(call.GroupId);
		}
	}
}
