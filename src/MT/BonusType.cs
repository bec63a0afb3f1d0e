namespace MT
{
    /// <summary>
    /// Stage start bonus; stored by its number, so members keep their places.
    /// </summary>
    public enum BonusType
    {
        None,
        Turn3,
        Turn5,
        Rocket,
        Butterfly,
        Bomb,
        Cube,
    }
}
