// Stand-in for DOTween's FloatOptions (plug-in options of a float tween; none are used).
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}
