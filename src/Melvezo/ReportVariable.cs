namespace Melvezo
{
    /// <summary>
    /// A watch value shown in the dev panel. Watcher fills unassigned static fields of this type.
    /// </summary>
    public class ReportVariable<T>
    {
        public T Value;

        public static implicit operator T(ReportVariable<T> v)
        {
            return v == null ? default(T) : v.Value;
        }

        public static implicit operator ReportVariable<T>(T value)
        {
            return new ReportVariable<T> { Value = value };
        }
    }
}
