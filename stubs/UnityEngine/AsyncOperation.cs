// Stands in for the Unity engine: UnityEngine.AsyncOperation.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float m_Progress;

        public bool isDone => done;
        public float progress => done ? 1f : m_Progress;
        /// <summary>
        /// This is ignored here. In Unity, false holds a scene load at 0.9 progress.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            done = true;
            completed?.Invoke(this);
        }
    }
}
