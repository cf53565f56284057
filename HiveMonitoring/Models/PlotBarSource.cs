/*
 * Adapts a PlotData sample buffer into a bar source for the plot library. Handlers added to or
 * removed from Changed are attached directly to the buffer's own Changed event, so they fire on
 * each added sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotBarSource<TSample> : IPlotBarSource where TSample : struct {
        public PlotBarSource(PlotData<TSample> source, Func<PlotData<TSample>, IPlotBar[]> getter) {
            _source = source;
            _getter = getter;
        }

        public IList<IPlotGrid> Grids => SGrids;

        /// <summary>
        /// The getter runs on every read, so each read builds new bars from the buffer's current
        /// contents.
        /// </summary>
        public IList<IPlotBar> Bars => _getter(_source);

        public event EventHandler Changed {
            add { _source.Changed += value; }
            remove { _source.Changed -= value; }
        }

        private readonly PlotData<TSample> _source;
        private readonly Func<PlotData<TSample>, IPlotBar[]> _getter;

        /// <summary>
        /// These grids are static, so every bar source shares the same array.
        /// </summary>
        private static readonly IPlotGrid[] SGrids = {
            new PlotLinearGrid(-1f, 1, Color.FromArgb(64, 128, 128, 128), 1f),
            new PlotLinearGrid(-0.5f, 1, Color.FromArgb(32, 128, 128, 128), 1f),
            new PlotLinearGrid(-0.25f, 4, Color.FromArgb(32, 128, 128, 128), 1f),
        };
    }
}
