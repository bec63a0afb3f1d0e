using Melvezo;

namespace MT
{
    /// <summary>
    /// Counts the player's turns: swaps, bursts and bomb combinations.
    /// </summary>
    public class TurnCounter : ResettableEntity
    {
        public class TurnStart : MessageBase
        {
            public int Turn;
        }

        public int CurrentTurn { get; private set; }

        protected override bool OnSetup()
        {
            CurrentTurn = 0;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// A new turn starts each time the board settles after a move.
        /// </summary>
        [Handler]
        void Handler(Stage.Stabled msg)
        {
            new TurnStart { Turn = CurrentTurn }.Dispatch();
        }

        [Handler]
        void Handler(Judge.Swapped msg)
        {
            ++CurrentTurn;
        }

        [Handler]
        void Handler(Judge.Burst msg)
        {
            ++CurrentTurn;
        }

        [Handler]
        void Handler(Judge.CombineBomb msg)
        {
            ++CurrentTurn;
        }
    }
}
