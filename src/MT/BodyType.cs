namespace MT
{
    /// <summary>
    /// Skeleton body of a character spine; parts fit only their own body type.
    /// </summary>
    public enum BodyType
    {
        None,
        Female,
        Male,
        Dog01,
        Dog02,
        Cat01,
    }
}
