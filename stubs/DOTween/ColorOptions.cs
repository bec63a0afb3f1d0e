// Stand-in for DOTween's ColorOptions (plug-in options of a colour tween; none are used).
namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions
    {
    }
}
