using Melvezo;

namespace MT
{
    /// <summary>
    /// Scouter's bot (ScouterOptions.EnableAutoPlay): each time the board settles it makes a move
    /// that matches and reports the goal progress turn by turn.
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

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            var progress = 0f;
            var count = 0;
            foreach (var objective in EntitySystem.Enumerable<Objective>())
            {
                progress += objective.GetPieceProgress();
                ++count;
            }

            new CurrentProgress
            {
                Progress = count > 0 ? progress / count : 1f,
                Turn = turnCounter.CurrentTurn,
                MaxActionCount = stage.MaxActionCount,
            }.Dispatch();

            PointI cell, other;
            if (stage.IsFinished || !judge.FindMove(out cell, out other))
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
    }
}
