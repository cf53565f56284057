/*
 * A named, coloured line over a PlotData buffer, whose getter turns each sample into a timestamp
 * and an optional value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotSeries<TSample> : IPlotLinearSeries where TSample : struct {
        public PlotSeries(PlotData<TSample> source, Func<TSample, (long timestamp, float? value)> getter) {
            _source = source;
            _getter = getter;
        }

        public Color Color { get; set; }
        public float Width { get; set; } = 1f;
        public string Name { get; set; }

        /// <summary>
        /// Truncates both bounds and adds one to xMax because the upper bound is exclusive. For
        /// example, 2.7 to 5.2 returns indices 2 through 5.
        /// </summary>
        public IList<PlotPoint> GetPoints(float xMin, float xMax) =>
            new PlotPoints<TSample>(_source, _getter, (int) xMin, (int) (xMax + 1f));

        private PlotData<TSample> _source;
        private Func<TSample, (long timestamp, float? value)> _getter;
    }
}
