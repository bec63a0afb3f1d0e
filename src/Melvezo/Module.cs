namespace Melvezo
{
    /// <summary>
    /// Base of the framework and game modules: every hook is an empty virtual.
    /// </summary>
    public abstract class Module : IModule
    {
        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void LastUpdate()
        {
        }

        public virtual void LateUpdate()
        {
        }

        public virtual void OnRegistered()
        {
        }

        public virtual void OnUnregistering()
        {
        }
    }
}
