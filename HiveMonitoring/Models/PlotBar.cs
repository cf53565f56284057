/*
 * A plot bar whose height is fixed when it is built and whose colour can be set later.
 */
using System.Drawing;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotBar : IPlotBar {
        public PlotBar(float height)
        {
            Height = height;
        }

        public float Height { get; }
        public Color Color { get; set; }
    }
}
