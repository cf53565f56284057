/*
 * Exposes a PlotData buffer and its series as a linear plot source. The X range is the window of
 * absolute sample indices still held in the buffer. Handlers added to or removed from Changed are
 * attached directly to the buffer, so listeners fire on each added sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotSource<TSample> : IPlotLinearSource where TSample : struct {
        public PlotSource(PlotData<TSample> source, PlotSeries<TSample>[] series) {
            _source = source;
            _series = series;
        }

        public float XMin => _source.MinIndex;

        /// <summary>
        /// MaxIndex is inclusive. Before any sample is added, XMax is -1 while XMin is 0.
        /// </summary>
        public float XMax => _source.MaxIndex;

        public IList<IPlotGrid> Grids => s_grids;

        public IList<IPlotLinearSeries> Series => _series;

        public event EventHandler Changed {
            add { _source.Changed += value; }
            remove { _source.Changed -= value; }
        }

        private PlotData<TSample> _source;
        private PlotSeries<TSample>[] _series;

        /// <summary>
        /// These grids are static, so every source shares the same array.
        /// </summary>
        static IPlotGrid[] s_grids = {
            new PlotLinearGrid(-1f, 1, Color.FromArgb(64, 128, 128, 128), 1f),
            new PlotLinearGrid(-0.5f, 1, Color.FromArgb(32, 128, 128, 128), 1f),
            new PlotLinearGrid(-0.25f, 4, Color.FromArgb(32, 128, 128, 128), 1f),
        };
    }
}
