/*
 * Presents a window of a PlotData buffer as a read-only list of plot points that are computed on
 * demand. Each indexer read maps an absolute sample index to its ring-buffer slot and runs the
 * getter on that sample. The constructor clamps the requested range to the samples still held, so
 * callers may ask for any range. Every member that would change the list throws.
 */
using System;
using System.Collections.Generic;
using HivePlots;

namespace HiveMonitoring.Models {
    public class PlotPoints<TSample> : IList<PlotPoint> where TSample : struct {
        public PlotPoints(PlotData<TSample> source, Func<TSample, (long timestamp, float? value)> getter, int from, int to) {
            // Only the array reference is stored, so samples added later can overwrite slots that
            // this list reads afterwards.
            _array = source.Data;
            _getter = getter;
            _offset = Math.Max(from, source.MinIndex);
            // Excludes the upper bound. With from 0, to 20, MinIndex 7 and MaxIndex 11, the offset
            // is 7 and the count is 5, so index 11 is the last point.
            _count = Math.Max(0, Math.Min(to, source.MaxIndex + 1) - _offset);
        }

        public PlotPoint this[int index] {
            get {
                // With 10 slots, absolute index 23 is read from slot 3.
                var sample = _getter(_array[(_offset + index) % _array.Length]);
                // X is the absolute sample index, not the position in this list, so points line up
                // with XMin and XMax of the source.
                return new PlotPoint((float)_offset + index, (sample.timestamp, sample.value));
            }
            set { throw new InvalidOperationException(); }
        }

        public int Count => _count;
        public bool IsReadOnly => true;

        public void Add(PlotPoint item) {
            throw new InvalidOperationException();
        }

        public void Clear() {
            throw new InvalidOperationException();
        }

        public bool Contains(PlotPoint item) {
            throw new InvalidOperationException();
        }

        public void CopyTo(PlotPoint[] array, int arrayIndex) {
            // Copies every point in order from arrayIndex onward, so the target needs room for
            // Count items.
            for (int i = 0; i < _count; i++) {
                array[arrayIndex++] = this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<PlotPoint> GetEnumerator() {
            for (int i = 0; i < _count; i++) {
                yield return this[i];
            }
        }

        public int IndexOf(PlotPoint item) {
            throw new NotSupportedException();
        }

        public void Insert(int index, PlotPoint item) {
            throw new InvalidOperationException();
        }

        public bool Remove(PlotPoint item) {
            throw new InvalidOperationException();
        }

        public void RemoveAt(int index) {
            throw new InvalidOperationException();
        }

        private TSample[] _array;
        private Func<TSample, (long timestamp, float? value)> _getter;
        int _offset;
        int _count;
    }
}
