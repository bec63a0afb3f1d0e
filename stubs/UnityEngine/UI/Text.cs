// Stands in for the Unity engine (UI): a label; it keeps its string and font settings, and measures with TextGenerator.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] bool m_BestFit;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [System.NonSerialized] TextGenerator generatorForLayout;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get => m_Font;
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get => m_FontSize;
            set
            {
                if (m_FontSize == value)
                    return;
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        public bool alignByGeometry
        {
            get => m_AlignByGeometry;
            set { m_AlignByGeometry = value; SetVerticesDirty(); }
        }

        public bool resizeTextForBestFit
        {
            get => m_BestFit;
            set { m_BestFit = value; SetVerticesDirty(); }
        }

        public VerticalWrapMode verticalOverflow
        {
            get => m_VerticalOverflow;
            set { m_VerticalOverflow = value; SetVerticesDirty(); }
        }

        /// <summary>Pixels per UI unit: the scale factor of the canvas the text is on.</summary>
        public float pixelsPerUnit
        {
            get
            {
                var canvas = GetComponentInParent<Canvas>();
                // Unity's Text returns the canvas scale only for a dynamic or missing font; for a
                // non-dynamic font it gives the font's own size over fontSize.
                return canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout => generatorForLayout ?? (generatorForLayout = new TextGenerator());

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Fields not set here (alignment, line spacing, rich text, wrap modes, pivot, color
            // and others) keep their defaults; Unity's Text copies them from its own settings.
            return new TextGenerationSettings
            {
                font = font,
                fontSize = fontSize,
                scaleFactor = pixelsPerUnit,
                alignByGeometry = alignByGeometry,
                resizeTextForBestFit = resizeTextForBestFit,
                verticalOverflow = verticalOverflow,
                generationExtents = extents
            };
        }

        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;

        public virtual float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit;

        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }
}
