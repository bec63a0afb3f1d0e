// Stand-in for DOTween's Ease (the curves the stand-in knows).
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InBack,
        OutBack,
    }
}
