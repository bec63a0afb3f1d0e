namespace Melvezo
{
    /// <summary>
    /// Lets RequirementManager unregister the modules it created, past the check that refuses
    /// them to everyone else.
    /// </summary>
    public interface ICordInnerAPI
    {
        bool UnregisterModule(IModule module);
    }
}
