namespace Melvezo
{
    /// <summary>
    /// Marks a class of static Serialize/Deserialize routines for messages.
    /// </summary>
    public interface ITagSerializeRoutine
    {
    }
}
