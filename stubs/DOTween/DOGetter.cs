// Stand-in for DOTween's DOGetter.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
