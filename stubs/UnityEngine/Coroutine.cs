// Stands in for the Unity engine: UnityEngine.Coroutine.
namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal System.Collections.Generic.Stack<System.Collections.IEnumerator> stack = new System.Collections.Generic.Stack<System.Collections.IEnumerator>();
        internal object waiting;
        internal float resumeAt;
        internal bool done;
        internal int stepFrame;
    }
}
