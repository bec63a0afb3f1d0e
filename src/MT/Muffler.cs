using Melvezo;

namespace MT
{
    /// <summary>
    /// The muffler cells of the stage, which hide what lies under them.
    /// </summary>
    public class Muffler : ResettableEntity
    {
        [Injection] StageData stageData;

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public bool IsMufflerCell(PointI cell)
        {
            return stageData.IsMufflerCell(cell);
        }
    }
}
