using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// One goal of the stage: a number of pieces to clear.
    /// </summary>
    public abstract class Objective : ResettableEntity<ObjectiveInfo>
    {
        public class Completed : MessageBase
        {
            public Objective Objective;
        }

        public class Changed : MessageBase
        {
            public Objective Objective;
        }

        public ObjectiveInfo Info { get; private set; }
        public bool IsCompleted { get; private set; }
        protected int Collected { get; private set; }

        protected override bool OnSetup(ObjectiveInfo info)
        {
            Info = info;
            IsCompleted = false;
            Collected = 0;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public ObjectiveResult Result
        {
            get { return new ObjectiveResult { Info = Info, IsCompleted = IsCompleted, RemainCount = GetPieceCount() }; }
        }

        /// <summary>
        /// Nothing more to do for this goal in the scene on screen.
        /// </summary>
        public virtual bool IsCompletedOnScene
        {
            get { return IsCompleted; }
        }

        /// <summary>
        /// Pieces still to clear.
        /// </summary>
        public int GetPieceCount()
        {
            return Mathf.Max(Info.ObjectiveValue - Collected, 0);
        }

        /// <summary>
        /// Share of the pieces cleared, 0 to 1.
        /// </summary>
        public float Progress
        {
            get { return Info.ObjectiveValue <= 0 ? 1f : Mathf.Min((float)Collected / Info.ObjectiveValue, 1f); }
        }

        public float GetPieceProgress()
        {
            return Progress;
        }

        /// <summary>
        /// Counts pieces cleared; the goal completes, once, when none is left.
        /// </summary>
        protected void Collect(int count)
        {
            if (IsCompleted)
                return;

            Collected += count;
            new Changed { Objective = this }.Dispatch();
            if (GetPieceCount() == 0)
            {
                IsCompleted = true;
                new Completed { Objective = this }.Dispatch();
            }
        }

        public static Sprite GetSprite(ObjectiveInfo info)
        {
            var name = info.ObjectiveType == Common.ObjectiveType.Color ? "Color_" + (TileColor)info.ObjectiveColor : info.ObjectiveType.ToString();
            return Resources.Load<Sprite>("Objective/" + name);
        }
    }
}
