/*
 * Kinds of screen transition; region changes on the world map play Focus.
 */
namespace MT
{
    public enum TransitionType
    {
        None,
        Fade,
        Point,
        Focus,
        PatternSwipe,
    }
}
