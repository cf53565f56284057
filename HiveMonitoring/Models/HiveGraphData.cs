/*
 * Caches one hive's graph points by timestamp and records the widest range ever requested, so
 * spans with no server data still count as covered.
 */
using HiveServer.Client.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HiveMonitoring.Models
{
    public class HiveGraphData
    {
        /// <summary>
        /// An empty store yields MaxValue and MinValue, which the Min and Max below then ignore.
        /// </summary>
        public long OldestLoaded => Data.Any() ? Data.First().Key : long.MaxValue;
        public long MostRecentLoaded => Data.Any() ? Data.Last().Key : long.MinValue;
        public long OldestLoadedOrRequested => Math.Min(OldestLoadRequest, OldestLoaded);
        public long MostRecentLoadedOrRequested => Math.Max(MostRecentLoadRequest, MostRecentLoaded);

        public SortedList<long, GraphPointsDto> Data { get; set; } = new SortedList<long, GraphPointsDto>();
        public long OldestLoadRequest { get; set; } = long.MaxValue;
        public long MostRecentLoadRequest { get; set; } = long.MinValue;
    }
}
