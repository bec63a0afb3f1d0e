// Stands in for the Unity engine: UnityEngine.TextGenerationSettings.
namespace UnityEngine
{
    /// <summary>
    /// Fewer fields than Unity's struct, which also holds color and pivot.
    /// </summary>
    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float scaleFactor;
        public float lineSpacing;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
    }
}
