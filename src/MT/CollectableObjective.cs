using Melvezo;

namespace MT
{
    /// <summary>
    /// Goal met by clearing tiles of one kind; a cleared tile first reserves its piece, then
    /// collects it.
    /// </summary>
    public abstract class CollectableObjective : Objective
    {
        public class CompleteReserved : MessageBase
        {
            public CollectableObjective Objective;
        }

        int reserved;

        public bool IsCompleteReserved { get { return reserved >= Info.ObjectiveValue; } }

        protected override bool OnSetup(ObjectiveInfo info)
        {
            reserved = 0;
            return base.OnSetup(info);
        }

        public abstract bool IsCollectingTile(Tile tile);

        /// <summary>
        /// Also done for the scene when no tile it collects is left in the active area.
        /// </summary>
        public override bool IsCompletedOnScene
        {
            get
            {
                if (IsCompleted)
                    return true;
                foreach (var tile in EntitySystem.Get<Grid>().GetTiles<Tile>(false))
                {
                    if (IsCollectingTile(tile))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True while a reserved piece is still on its way to the goal.
        /// </summary>
        public bool IsCollecting()
        {
            return reserved > Info.ObjectiveValue - GetPieceCount() && !IsCompleted;
        }

        [Handler]
        void Handler(Tile.Destroyed msg)
        {
            if (!msg.StillAlive && IsCollectingTile(msg.Tile))
                CollectPiece();
        }

        protected void CollectPiece()
        {
            if (IsCompleteReserved)
                return;

            ++reserved;
            if (IsCompleteReserved)
                new CompleteReserved { Objective = this }.Dispatch();
            Collect(1);
        }
    }
}
