// Stands in for the Unity engine: UnityEngine.WebCamTexture (this machine has no camera).
namespace UnityEngine
{
    public sealed class WebCamTexture : Texture
    {
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            width = requestedWidth;
            height = requestedHeight;
        }

        public static WebCamDevice[] devices => new WebCamDevice[0];
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => 0;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
