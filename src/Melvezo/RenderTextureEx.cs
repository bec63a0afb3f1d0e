using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Sets RenderTexture.active and restores the earlier one on the matching PopActive.
    /// </summary>
    public static class RenderTextureEx
    {
        static Stack<RenderTexture> actives = new Stack<RenderTexture>();

        public static void PushActive(RenderTexture texture)
        {
            actives.Push(RenderTexture.active);
            RenderTexture.active = texture;
        }

        public static void PopActive()
        {
            RenderTexture.active = actives.Pop();
        }
    }
}
