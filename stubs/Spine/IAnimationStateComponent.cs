// Stand-in for spine-unity's IAnimationStateComponent.
namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }
}
