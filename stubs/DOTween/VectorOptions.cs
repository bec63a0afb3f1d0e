// Stand-in for DOTween's VectorOptions (plug-in options of a Vector3 tween; none are used).
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions
    {
    }
}
