namespace Melvezo
{
    /// <summary>
    /// Update order of modules: lower runs first. RequirementManager registers at 3000.
    /// </summary>
    public enum ModulePriority
    {
        Early = 2000,
        Default = 3000,
    }
}
