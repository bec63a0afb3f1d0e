// Stands in for the Unity engine: UnityEngine.TextGenerator (measures with a plain font model: a Latin glyph half an em wide,
// a wide (CJK) glyph one em, lines 1.2 em high, words wrapped to the width of the extents).
namespace UnityEngine
{
    public sealed class TextGenerator
    {
        static float GlyphWidth(char c, float size) => c >= 0x1100 ? size : size * 0.5f;

        /// <summary>Widths of the lines after wrapping to maxWidth (no wrapping when maxWidth is 0 or less).</summary>
        static System.Collections.Generic.List<float> Lines(string text, float size, float maxWidth)
        {
            var lines = new System.Collections.Generic.List<float>();
            foreach (var para in (text ?? "").Split('\n'))
            {
                float line = 0f, word = 0f;
                foreach (var c in para)
                {
                    var w = GlyphWidth(c, size);
                    if (maxWidth > 0f && line + word + w > maxWidth && line + word > 0f)
                    {
                        if (c == ' ' || line == 0f || c >= 0x1100)
                        {
                            lines.Add(line + word);
                            line = 0f;
                            word = c == ' ' ? 0f : w;
                            continue;
                        }
                        lines.Add(line);
                        line = 0f;
                    }
                    word += w;
                    if (c == ' ' || c >= 0x1100)
                    {
                        line += word;
                        word = 0f;
                    }
                }
                lines.Add(line + word);
            }
            return lines;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            var scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            var max = 0f;
            foreach (var w in Lines(str, settings.fontSize, 0f))
                max = Mathf.Max(max, w);
            return max * scale;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            var scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            var spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return Lines(str, settings.fontSize, settings.generationExtents.x).Count * settings.fontSize * 1.2f * spacing * scale;
        }
    }
}
