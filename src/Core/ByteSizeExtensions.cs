using System.Globalization;

namespace Core
{
    // Byte counts as the loading texts and logs show them.
    public static class ByteSizeExtensions
    {
        // Megabytes with one decimal, e.g. 1572864 -> "1.5".
        public static string BytesToMB(this long bytes)
        {
            return (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture);
        }

        // In the largest unit that keeps the number at 1 or more, e.g. 1536 -> "1.5 KB".
        public static string BytesToString(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = bytes;
            int unit = 0;
            while (value >= 1024.0 && unit < units.Length - 1)
            {
                value /= 1024.0;
                unit++;
            }
            return value.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
