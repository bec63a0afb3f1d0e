// Stands in for the Unity engine: UnityEngine.DrivenTransformProperties.
using System;

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchorMinX = 2,
        AnchorMinY = 4,
        AnchorMaxX = 8,
        AnchorMaxY = 16,
        Anchors = 30,
    }
}
