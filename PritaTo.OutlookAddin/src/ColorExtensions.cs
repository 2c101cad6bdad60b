/*
 * Blends RGB channels linearly: amount 1 gives color, 0 gives backColor, 0.5 averages channels,
 * truncated; the result is opaque.
 */
using System.Drawing;

namespace PritaTo.OutlookAddin
{
    internal static class ColorExtensions
    {
        public static Color Blend(this Color color, Color backColor, double amount)
        {
            var r = (byte)((color.R * amount) + backColor.R * (1 - amount));
            var g = (byte)((color.G * amount) + backColor.G * (1 - amount));
            var b = (byte)((color.B * amount) + backColor.B * (1 - amount));
            return Color.FromArgb(r, g, b);
        }
    }
}
