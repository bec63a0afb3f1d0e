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

        /// <summary>
        /// Pieces still to clear.
        /// </summary>
        public int GetPieceCount()
        {
            return Mathf.Max(Info.ObjectiveValue - Collected, 0);
        }

        public float GetPieceProgress()
        {
            return Info.ObjectiveValue <= 0 ? 1f : Mathf.Min((float)Collected / Info.ObjectiveValue, 1f);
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
