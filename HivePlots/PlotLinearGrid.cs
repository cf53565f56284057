/*
 * An immutable grid: X and Y line spacing, colour and stroke width, all fixed when it is
 * constructed.
 */
using System.Drawing;

namespace HivePlots
{
    public class PlotLinearGrid : IPlotGrid
    {
        public PlotLinearGrid(float xPeriod, float yPeriod, Color color, float width)
        {
            XPeriod = xPeriod;
            YPeriod = yPeriod;
            Color = color;
            Width = width;
        }

        public float XPeriod { get; }
        public float YPeriod { get; }
        public Color Color { get; }
        public float Width { get; }
    }
}
