// Stand-in for DOTween's TweenCallback.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
