using Melvezo;

namespace MT
{
    /// <summary>
    /// Ice-cream vent on a cell; ice cream reaching it is collected.
    /// </summary>
    public class Vent : ResettableEntity<PointI>
    {
        public PointI Cell { get; private set; }

        protected override bool OnSetup(PointI cell)
        {
            Cell = cell;
            return true;
        }

        protected override void OnCleanup()
        {
        }
    }
}
