/*
 * Turns a DOTween tweener's completion into a ChoreSignal; Cancel detaches the handler before
 * killing the tween, so Kill cannot reach Callback.
 */
using DG.Tweening;

namespace Melvezo
{
    public class ChoreSignalTweenCompletion : ChoreSignal
    {
        private global::DG.Tweening.Tweener tweener;

        public ChoreSignalTweenCompletion(global::DG.Tweening.Tweener tweener_)
        {
            IsSharable = true;
            tweener = tweener_;
            tweener.onComplete += Callback;
        }

        private void Callback()
        {
            tweener.onComplete -= Callback;
            Trigger();
        }

        public override void Cancel()
        {
            tweener.onComplete -= Callback;
            tweener.Kill();
            base.Cancel();
        }
    }
}
