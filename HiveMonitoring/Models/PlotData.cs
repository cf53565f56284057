/*
 * Keeps a fixed-size ring buffer of samples and a count of how many have been added, so MinIndex
 * and MaxIndex give the absolute sample indices still held. AddSample overwrites the oldest slot
 * and raises Changed. The factory methods wrap this buffer in sources, series, bar sources and
 * bars. Sources, series and bar sources keep a reference to the buffer and read it later, so they
 * see samples added after they were made.
 */
using System;
using System.Drawing;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotData<TSample> where TSample : struct {
        public PlotData(int sampleCount) {
            _samples = new TSample[sampleCount];
        }

        /// <summary>
        /// With 10 slots and 25 samples added, MinIndex is 15 and MaxIndex is 24. Before any sample
        /// is added, MinIndex is 0 and MaxIndex is -1.
        /// </summary>
        public int MinIndex => Math.Max(0, _sampleCount - _samples.Length);

        public int MaxIndex => _sampleCount - 1;

        public event EventHandler Changed;

        public void AddSample(TSample sample) {
            // The count restarts at zero here, so the index window starts again from the
            // beginning.
            if (_sampleCount == Int32.MaxValue) {
                _sampleCount = 0;
            }

            // The slot is the absolute index modulo capacity: with 10 slots, the sample with
            // absolute index 25 goes to slot 5.
            _samples[_sampleCount++ % _samples.Length] = sample;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public PlotSource<TSample> GetSource(params PlotSeries<TSample>[] series) {
            return new PlotSource<TSample>(this, series);
        }

        public PlotBarSource<TSample> GetBarSource(Func<PlotData<TSample>, IPlotBar[]> getter) {
            return new PlotBarSource<TSample>(this, getter);
        }

        public PlotSeries<TSample> GetSeries(Func<TSample, (long timestamp, float? value)> getter, 
            string name, Color color, float width = 2f) {
            return new PlotSeries<TSample>(this, getter) { Color = color, Width = width, Name = name};
        }

        public PlotBar GetBar(float height, Color color) {
            return new PlotBar(height) { Color = color };
        }

        internal TSample[] Data => _samples;

        private TSample[] _samples;
        private int _sampleCount;
    }
}
