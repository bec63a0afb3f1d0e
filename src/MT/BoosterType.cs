/*
 * Lists the five kinds of booster, each as a plain enum value.
 */
namespace MT
{
    public enum BoosterType
    {
        RoundBomb,
        LineBomb,
        CubeBomb,
        Eraser,
        Scissors,
    }
}
