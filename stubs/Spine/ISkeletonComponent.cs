// Stand-in for spine-unity's ISkeletonComponent.
namespace Spine.Unity
{
    public interface ISkeletonComponent
    {
        Skeleton Skeleton { get; }
    }
}
