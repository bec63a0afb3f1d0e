namespace Melvezo
{
    /// <summary>
    /// Base of FSM parts: entities whose state methods run in the FSM of the context holding them.
    /// </summary>
    public abstract class FSMPartBase : EntityBase
    {
    }
}
