using Melvezo;

namespace MT
{
    /// <summary>
    /// Board frame around the cells; drawn by the view, nothing to set up here.
    /// </summary>
    public class Frame : ResettableEntity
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
