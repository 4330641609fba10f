/*
 * Concatenates objects into strings and compares strings ordinally, giving false rather than
 * throwing when an argument is null. The pending buffer is static and shared by every caller, so
 * text added from anywhere lands in the same result until the next Finish.
 */
using System.Text;

namespace Core
{
    /// <summary>
    /// String helpers. Build joins its parts at once; Add and AddLine collect parts in one shared
    /// buffer until Finish hands the text back and empties the buffer.
    /// </summary>
    public static class Str
    {
        public const string EMPTY = "";

        private static readonly StringBuilder s_Pending = new StringBuilder();

        public static string Build(params object[] parts)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < parts.Length; ++i)
            {
                // StringBuilder.Append adds nothing for a null part, so nulls are skipped:
                // Build("a", null, 1) gives "a1".
                builder.Append(parts[i]);
            }
            return builder.ToString();
        }

        public static void Add(params object[] parts)
        {
            for (var i = 0; i < parts.Length; ++i)
            {
                s_Pending.Append(parts[i]);
            }
        }

        public static void AddLine(params object[] parts)
        {
            Add(parts);
            s_Pending.Append('\n');
        }

        public static string Finish()
        {
            var text = s_Pending.ToString();
            // Setting Length to 0 empties the buffer but keeps its capacity for the next parts.
            s_Pending.Length = 0;
            return text;
        }

        public static bool IsEmpty(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool Equals(string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.Ordinal);
        }

        public static bool StartsWith(string text, string prefix)
        {
            // When either argument is null the result is false instead of an exception.
            return text != null && prefix != null && text.StartsWith(prefix, System.StringComparison.Ordinal);
        }

        public static bool Contains(string text, string part)
        {
            return text != null && part != null && text.IndexOf(part, System.StringComparison.Ordinal) >= 0;
        }
    }
}
