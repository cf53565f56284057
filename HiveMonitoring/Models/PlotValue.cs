/*
 * Holds one plotted sample: a time plus values keyed by graph attribute, with equality that
 * compares the dictionary by reference.
 */
namespace HiveMonitoring.Models
{
    using System;
    using System.Collections.Generic;
    using HiveServer.Client.Enums;

    public readonly struct PlotValue : IEquatable<PlotValue>
    {
        /// <summary>
        /// The default value, with Time 0 and a null Values.
        /// </summary>
        public static PlotValue Empty;

        public PlotValue(long time, Dictionary<GraphAttribute, object> values)
        {
            Time = time;
            Values = values;
        }

        public long Time { get; }

        public Dictionary<GraphAttribute, object> Values { get; }

        public bool Equals(PlotValue other)
        {
            // Values is compared by reference, so equal contents in separate dictionaries count as
            // unequal.
            return Time == other.Time && Equals(Values, other.Values);
        }

        public override bool Equals(object obj)
        {
            return obj is PlotValue plotValue && Equals(plotValue);
        }

        public override int GetHashCode()
        {
            unchecked {
                return (Time.GetHashCode() * 397) ^ (Values != null ? Values.GetHashCode() : 0);
            }
        }
    }
}
