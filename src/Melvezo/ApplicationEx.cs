using UnityEngine;
using UnityEngine.Rendering;

namespace Melvezo
{
    public static class ApplicationEx
    {
        /// <summary>
        /// Running without a graphics device, as a server build does.
        /// </summary>
        public static bool IsHeadless
        {
            get { return SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null; }
        }
    }
}
