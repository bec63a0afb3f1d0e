namespace MT
{
    /// <summary>
    /// Out covers the screen, In uncovers it, OutIn covers and at once uncovers it (a flash).
    /// </summary>
    public enum TransitionDirection
    {
        In,
        Out,
        OutIn,
    }
}
