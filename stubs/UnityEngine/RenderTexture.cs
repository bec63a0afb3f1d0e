// Stands in for the Unity engine: UnityEngine.RenderTexture (nothing is drawn; it holds its clear colour).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        internal Color clearColor = Color.black;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTextureFormat format { get; set; }

        internal Color GetPixel(int x, int y) => clearColor;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);

        /// <summary>
        /// The readWrite argument is ignored, and each call makes a new texture, whereas Unity
        /// reuses pooled ones.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);

        public bool Create() => true;

        public void Release()
        {
        }
    }
}
