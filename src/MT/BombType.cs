namespace MT
{
    /// <summary>
    /// Kinds of bomb tile; stored in four bits of MatchTestResult, so values stay below 16.
    /// </summary>
    public enum BombType
    {
        None,
        Round,
        Vertical,
        Horizontal,
        VerticalRocket,
        HorizontalRocket,
        Homing,
        Cube,
    }
}
