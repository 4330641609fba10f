/*
 * Parses hex colour strings into Unity Colors and falls back to white.
 */
using System.Globalization;
using UnityEngine;

namespace UnityExtensions
{
    public static class ColorConstants
    {
        // "RRGGBB" or "RRGGBBAA", with or without a leading '#'; anything else gives white.
        public static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return Color.white;
            }
            // TrimStart removes every leading '#', not just one.
            hex = hex.TrimStart('#');
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return Color.white;
            }
            if (hex.Length == 6)
            {
                // Six digits get a full alpha byte appended, e.g. FF8000 becomes FF8000FF.
                value = (value << 8) | 0xFF;
            }
            // Each byte is divided by 255, e.g. hex 80 = 128 gives about 0.502.
            return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }
    }
}
