// Stand-in for DOTween's DOSetter.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T value);
}
