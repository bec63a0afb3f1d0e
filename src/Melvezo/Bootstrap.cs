namespace Melvezo
{
    /// <summary>
    /// The start-up steps of a game; Execution creates the game's subclass and runs it once.
    /// </summary>
    public abstract class Bootstrap
    {
        public abstract void BeginHook();
        public abstract void InitializeSystem();
        public abstract void InitializeEnvironment();
        public abstract void InitializeWatcher();
        public abstract void InitializeModule();
        public abstract void EndHook();

        public void Run()
        {
            BeginHook();
            InitializeSystem();
            GameSystem.AssemblyCatalog.Add<IModule>();
            GameSystem.AssemblyCatalog.Add<EntityBase>();
            GameSystem.AssemblyCatalog.Parse(GetType().Assembly);
            InitializeEnvironment();
            InitializeWatcher();
            InitializeModule();
            EndHook();
        }
    }
}
