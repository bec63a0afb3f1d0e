// Stand-in for spine-unity's SkeletonDataAsset: the skeleton read from its Spine JSON export (no atlas; nothing is drawn).
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public TextAsset skeletonJSON;
        public float scale = 0.01f;

        private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null && skeletonJSON != null)
                skeletonData = new SkeletonJson { Scale = scale }.ReadSkeletonData(skeletonJSON.text);
            if (skeletonData == null && !quiet)
                Debug.LogError("SkeletonDataAsset has no skeleton JSON: " + name);
            return skeletonData;
        }
    }
}
