// Stands in for the Unity engine (U2D): a sprite atlas asset, only held and unloaded.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
