// Stands in for the Unity engine (Rendering): the kinds of graphics device.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        OpenGLCore = 17
    }
}
