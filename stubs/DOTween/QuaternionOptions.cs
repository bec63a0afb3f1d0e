// Stand-in for DOTween's QuaternionOptions (plug-in options of a rotation tween; none are used).
namespace DG.Tweening.Plugins.Options
{
    public struct QuaternionOptions
    {
    }
}
