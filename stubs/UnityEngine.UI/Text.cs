// Stand-in for UnityEngine.UI.Text: keeps its text, font and font size; nothing is drawn. Its text
// generator and generation settings come from these (see TextGenerator.cs).

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;
        private Font m_Font;
        private int m_FontSize = 14;
        private TextGenerator m_TextCache;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null)
                {
                    m_TextCache = new TextGenerator();
                }
                // Refilled with the text on every read here; Unity fills its generator only when
                // the graphic rebuilds.
                m_TextCache.Populate(m_Text);
                return m_TextCache;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unity also fills alignment, wrapping and scale; here only font, size and extents are
            // set.
            TextGenerationSettings settings = new TextGenerationSettings();
            settings.font = m_Font;
            settings.fontSize = m_FontSize;
            settings.generationExtents = extents;
            return settings;
        }
    }
}
