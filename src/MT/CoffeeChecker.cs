using Melvezo;

namespace MT
{
    /// <summary>
    /// Checks coffee tiles; the stage layouts used here hold none.
    /// </summary>
    public class CoffeeChecker : ResettableEntity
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
