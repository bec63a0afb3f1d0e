using Melvezo;

namespace MT
{
    /// <summary>
    /// Shares out butterfly targets; each butterfly picks its own here.
    /// </summary>
    public class ButterflyControlTower : ResettableEntity
    {
        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }
    }
}
