// Stands in for the Unity engine: UnityEngine.ScreenCapture (nothing is drawn, so a capture is a black screen-sized picture).
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            var size = Mathf.Max(1, superSize);
            var tex = new Texture2D(Screen.width * size, Screen.height * size, TextureFormat.RGBA32, false);
            var black = new Color[tex.width * tex.height];
            for (var i = 0; i < black.Length; i++)
                black[i] = Color.black;
            tex.SetPixels(black);
            return tex;
        }
    }
}
