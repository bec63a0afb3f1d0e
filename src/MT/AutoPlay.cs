using Melvezo;

namespace MT
{
    /// <summary>
    /// Scouter's bot (ScouterOptions.EnableAutoPlay): each time the board settles it makes a move
    /// that matches and reports the goal progress turn by turn, the last turn's as the stage ends.
    /// </summary>
    public class AutoPlay : ResettableEntity
    {
        public class CurrentProgress : MessageBase
        {
            public float Progress;
            public int Turn;
            public int MaxActionCount;
        }

        [Injection] Judge judge;
        [Injection] Stage stage;
        [Injection] TurnCounter turnCounter;

        StageInputModule.Swipe swipe = new StageInputModule.Swipe();
        int reportedTurn;

        protected override bool OnSetup()
        {
            reportedTurn = -1;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// The last turn is reported here, before Scouter.NextTest starts the next run's table:
        /// the flow control may finish the stage within the Stabled that ends it.
        /// </summary>
        [Handler]
        void Handler(StageFinishDirect.StageTotallyFinished msg)
        {
            if (turnCounter.CurrentTurn != reportedTurn)
                Report();
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            if (stage.IsFinished)
                return;
            Report();

            PointI cell, other;
            if (!judge.FindMove(out cell, out other))
                return;

            if (cell == other)
            {
                new StageInputModule.DoubleTap { TargetCell = cell }.Dispatch();
                return;
            }

            swipe.TargetCell = cell;
            swipe.OtherCell = other;
            swipe.Dispatch();
        }

        void Report()
        {
            var progress = 0f;
            var count = 0;
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                progress += objective.GetPieceProgress();
                ++count;
            }

            reportedTurn = turnCounter.CurrentTurn;
            new CurrentProgress
            {
                Progress = count > 0 ? progress / count : 1f,
                Turn = reportedTurn,
                MaxActionCount = stage.MaxActionCount,
            }.Dispatch();
        }
    }
}
