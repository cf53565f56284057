/*
 * Turns a value into a rounded percentage of the Min to Max span, then applies Clamp with the
 * bounds 0 and 100.
 */
using System;
using HiveMonitoring.Extensions;

namespace HiveMonitoring.Models {
    public class Range {
        public float Min { get; set; }
        public float Max { get; set; }

        public float ToPercentage(double value) =>
            (float) Math.Round((value - Min) / (Max - Min) * 100d).Clamp(0d, 100d);
    }
}
