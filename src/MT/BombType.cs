namespace MT
{
    /// <summary>
    /// Kinds of bomb tile; stored in four bits of MatchTestResult, so values stay below 16.
    /// Round to Homing are the bonus bombs of a clear (StageSuccessScenario indexes its unlock stages by value);
    /// the rockets the boosters place are the line bombs under their other name, set off as those.
    /// </summary>
    public enum BombType
    {
        None,
        Round,
        Vertical,
        Horizontal,
        Homing,
        Cube,
        VerticalRocket = Vertical,
        HorizontalRocket = Horizontal,
    }
}
