using Melvezo;

namespace MT
{
    /// <summary>
    /// Wave drawn when gravity turns; gravity here never turns.
    /// </summary>
    public class GravityWave : ResettableEntity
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
