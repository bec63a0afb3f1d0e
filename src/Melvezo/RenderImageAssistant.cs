using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Sends a camera's rendered image to a receiver as a Rendered message, for it to blit into
    /// Dest. Unhandled, the image is copied unchanged.
    /// </summary>
    public static class RenderImageAssistant
    {
        public class Rendered : MessageBase
        {
            public RenderTexture Source;
            public RenderTexture Dest;
        }

        public class Hook : MonoBehaviour
        {
            public object Receiver;

            void OnRenderImage(RenderTexture source, RenderTexture destination)
            {
                var msg = new Rendered { Source = source, Dest = destination };
                if (!msg.DispatchTo(Receiver)) Graphics.Blit(source, destination);
            }
        }

        public static void Enable(Camera camera, object receiver)
        {
            var hook = camera.GetComponent<Hook>();
            if (hook == null) hook = camera.gameObject.AddComponent<Hook>();
            hook.Receiver = receiver;
        }

        public static void Disable(Camera camera)
        {
            var hook = camera.GetComponent<Hook>();
            if (hook != null) Object.Destroy(hook);
        }
    }
}
