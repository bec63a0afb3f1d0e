// Stand-in for DOTween's LogBehaviour.
namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly,
    }
}
