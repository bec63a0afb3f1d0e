namespace Melvezo
{
    /// <summary>
    /// A module registered with GameSystem; ModuleManager calls the hooks in priority order.
    /// </summary>
    public interface IModule
    {
        void Update();
        void FixedUpdate();
        void LastUpdate();
        void OnRegistered();
        void OnUnregistering();
    }
}
