// Stand-in for UnityEngine.TextGenerator and TextGenerationSettings, the text layout that UI Text uses.
// No font is loaded and nothing is drawn: every character counts as visible, and a preferred width is
// measured at a fixed advance of half the font size per character, on the longest line.

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
    }

    public sealed class TextGenerator
    {
        private int m_CharacterCountVisible;

        public int characterCountVisible
        {
            get { return m_CharacterCountVisible; }
        }

        internal void Populate(string str)
        {
            m_CharacterCountVisible = str == null ? 0 : str.Length;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0f;
            }
            int longestLine = 0;
            foreach (string line in str.Split('\n'))
            {
                longestLine = Mathf.Max(longestLine, line.Length);
            }
            return longestLine * settings.fontSize * 0.5f;
        }
    }
}
