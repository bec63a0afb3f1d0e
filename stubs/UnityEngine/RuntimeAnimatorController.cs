// Stands in for the Unity engine: UnityEngine.RuntimeAnimatorController.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
