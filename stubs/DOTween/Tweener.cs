// Stand-in for DOTween's Tweener (a tween of one value).
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
    }
}
