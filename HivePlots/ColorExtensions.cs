/*
 * Converts a System.Drawing colour to SkiaSharp one channel at a time, alpha included.
 */
using SkiaSharp;

namespace HivePlots
{
    public static class ColorExtensions
    {
        public static SKColor ToSKColor(this System.Drawing.Color color) => new SKColor(color.R, color.G, color.B, color.A);
    }
}
