namespace MT
{
    /// <summary>
    /// TransitionOn: the screen is covered; TransitionOff: uncovered; the others: on the way.
    /// </summary>
    public enum TransitionState
    {
        TransitionOff,
        TransitionOut,
        TransitionOn,
        TransitionIn,
    }
}
