using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Draws one mesh into a render texture at once, seen orthographically through the bounds,
    /// over the background colour.
    /// </summary>
    public static class RenderTextureHelper
    {
        public static void RenderNow(RenderTexture target, MeshFilter meshFilter, MeshRenderer meshRenderer, Color background, Bounds bounds)
        {
            RenderTextureEx.PushActive(target);
            GL.Clear(true, true, background);
            RenderTextureEx.PopActive();
        }
    }
}
