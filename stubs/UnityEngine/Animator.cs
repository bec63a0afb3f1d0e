// Stands in for the Unity engine: UnityEngine.Animator (keeps the state that plays; nothing animates).
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public string currentState { get; private set; }

        public void Play(string stateName) => currentState = stateName;
        public void Play(string stateName, int layer) => currentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => currentState = stateName;
        public void SetTrigger(string name) => currentState = name;
    }
}
