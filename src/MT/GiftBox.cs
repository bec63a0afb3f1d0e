using Melvezo;

namespace MT
{
    /// <summary>
    /// Gift-box gimmick; the stage layouts used here hold none.
    /// </summary>
    public class GiftBox : ResettableEntity
    {
        public class DespawnRequest : RequestBase
        {
        }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }
    }
}
