using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Hint giver: while active, a board left still for AdviseDelay seconds shows a possible move.
    /// </summary>
    public class Adviser : ResettableEntity
    {
        public class Advised : MessageBase
        {
            public PointI Cell;
            public PointI OtherCell;
        }

        bool isActive;
        bool isForced;
        [Managed]
        Chore adviseChore;

        protected override bool OnSetup()
        {
            isActive = false;
            isForced = false;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// A forced setting holds until the next forced one; unforced calls do not change it.
        /// </summary>
        public void SetActive(bool active, bool force = false)
        {
            if (isForced && !force)
                return;
            isForced = force && !active;
            isActive = active;
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            Smart.Cleanup(ref adviseChore);
            adviseChore = Chore.Execute(Advise);
        }

        [Handler]
        void Handler(Stage.Unstabled msg)
        {
            Smart.Cleanup(ref adviseChore);
        }

        IEnumerator Advise()
        {
            yield return WaitFor.GameSeconds(Model.StageOptions.AdviseDelay);

            PointI cell, other;
            if (isActive && EntitySystem.Get<Judge>().FindMove(out cell, out other))
                new Advised { Cell = cell, OtherCell = other }.Dispatch();
        }
    }
}
