using Melvezo;

namespace MT
{
    /// <summary>
    /// Stage background; the stage layouts used here set none.
    /// </summary>
    public class Background : ResettableEntity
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
