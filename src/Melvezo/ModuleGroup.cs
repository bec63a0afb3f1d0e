/*
 * Wraps a group id in a small struct whose methods forward to GameSystem.GroupManager and
 * GameSystem. Define registers the id and returns the wrapper, so setup calls can be chained.
 */
namespace Melvezo
{
	///<summary>
	///	 ModuleGroup struct
	///		A struct to define a group with default 
	///	</summary>
	public struct ModuleGroup
	{
		private string id;
		public static ModuleGroup Define(string id)
		{
			GameSystem.GroupManager.DefineGroup(id);
			return new ModuleGroup { id = id };
		}
		public static bool IsDefined(string id)
		{
			return GameSystem.GroupManager.FindGroup(id) != null;
		}
		public ModuleGroup TopOf(ModuleGroup g)
		{
			return TopOf(g.id);
		}
		/// <summary>
		/// Registers this group as a top of bottomId by calling SetBottomOf(bottomId, id). It
		/// returns this struct, so calls can be chained, as in
		/// Define("A").TopOf("B").HasExclusiveTag("t").
		/// </summary>
		public ModuleGroup TopOf(string bottomId)
		{
			GameSystem.GroupManager.SetBottomOf(bottomId, id);
			return this;
		}
		public ModuleGroup HasExclusiveTag(string tag)
		{
			GameSystem.GroupManager.SetExclusiveTag(id, tag);
			return this;
		}
		public static implicit operator string(ModuleGroup g) { return g.id; }
		public void Add(IModule m, ModulePriority p = ModulePriority.Default)
		{
			GameSystem.RegisterModule(m, id, p);
		}
		public void Cleanup(bool includeTopGroup = false)
		{
			GameSystem.UnregisterModuleGroup(id, includeTopGroup);
		}
		public bool IsActivated()
		{
			return GameSystem.GroupManager.IsGroupActivated(id);
		}
	}

}
