// Stands in for the Unity engine: UnityEngine.GL (immediate drawing; clearing sets the active target's colour, nothing else is drawn).
namespace UnityEngine
{
    public sealed class GL
    {
        public const int TRIANGLE_STRIP = 5;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null)
                RenderTexture.active.clearColor = backgroundColor;
        }
    }
}
