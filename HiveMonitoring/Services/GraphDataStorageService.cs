/*
 * Serves hive history from a per-hive in-memory cache and fetches from the server only the spans
 * it does not yet cover. GetPlotDataAsync and GetLastDayWeatherDataAsync both set Loading, call
 * LoadDataIfNecessaryAsync to fill the cache for their window, then read the cached points
 * strictly between the window's ends. LoadDataIfNecessaryAsync works out the missing span under
 * one semaphore shared by all hives, and LoadNewDataAsync pages that span in backwards.
 * Throughout, the parameter named to is the older timestamp and from is the newer one.
 */
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveServer.Client;
using HiveServer.Client.Converters;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WeatherPredictor.Models;

namespace HiveMonitoring.Services
{
    public class GraphDataStorageService
    {
        public static readonly GraphDataStorageService Instance = new GraphDataStorageService();

        private readonly ServerClientManager _serverClientManager = ServerClientManager.Instance;
        /// <summary>
        /// Static and sized one, so only one cache fill runs at a time across all hives.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        private readonly Dictionary<int, HiveGraphData> _data = new Dictionary<int, HiveGraphData>();
        /// <summary>
        /// A window ending at most five minutes past the newest loaded or requested time is treated
        /// as current and is not refetched.
        /// </summary>
        private const long RefreshToleranceMs = 5 * 60 * 1000;
        private bool _loading;

        private GraphDataStorageService() { }

        public event LoadingStateChangedEventHandler LoadingStatusChanged;

        public bool Loading
        {
            get => _loading;
            // Raises LoadingStatusChanged only on an actual change, so setting the same value
            // again stays silent.
            private set
            {
                if (_loading == value)
                    return;
                _loading = value;
                LoadingStatusChanged?.Invoke(this, new LoadingStateChangedEventArgs(_loading));
            }
        }

        public async Task<PlotData<PlotValue>> GetPlotDataAsync(int hiveId, GraphAttribute[] attributes, long to, long from, bool force)
        {
            // An empty or reversed window yields an empty plot without touching the cache or
            // Loading.
            if (from <= to)
                return new PlotData<PlotValue>(1);

            Loading = true;
            await LoadDataIfNecessaryAsync(hiveId, to, from, force);
            var relevantData = _data[hiveId].Data.Where(kv => to < kv.Key && kv.Key < from).ToArray();
            var dataGraph = new PlotData<PlotValue>(relevantData.Length);
            foreach (var point in relevantData)
            {
                var attributeValues = new Dictionary<GraphAttribute, object>(attributes.Length);
                foreach (var attribute in attributes)
                {
                    // Every requested attribute gets a key, set to null where the point lacks it,
                    // so each sample has the same shape.
                    if (point.Value.AttributeValues.TryGetValue(attribute, out var attributeValue))
                    {
                        attributeValues[attribute] = attributeValue;
                    }
                    else
                    {
                        attributeValues[attribute] = null;
                    }
                }

                dataGraph.AddSample(new PlotValue(point.Key, attributeValues));
            }

            Loading = false;
            return dataGraph;
        }

        public async Task<DayWeather> GetLastDayWeatherDataAsync(int hiveId, bool force)
        {
            Loading = true;
            // Before noon the window is the three full days before today; from noon on it is the
            // two days before today plus today up to now. For example, at 09:00 it runs from
            // midnight three days ago to midnight today.
            int boundaryHour = 12;

            DateTime endDateTime = DateTime.Now.Hour < boundaryHour ? DateTime.Now.Date : DateTime.Now;
            long from = endDateTime.ToUnixTime();
            DateTime startDateTime = DateTime.Now.Hour < boundaryHour ? DateTime.Now.Date.AddDays(-3) : DateTime.Now.Date.AddDays(-2);
            long to = startDateTime.ToUnixTime();
            await LoadDataIfNecessaryAsync(hiveId, to, from, force);
            var relevantData = _data[hiveId].Data.Where(kv => to < kv.Key && kv.Key < from).ToArray();
            var dayForecasts = new List<DayWeather>(relevantData.Length);

            if (!relevantData.Any())
            {
                Loading = false;
                return null;
            }

            from = to;
            long toNextDay = from + 24 * 60 * 60 * 1000;
            int forecastsIndex = 0;
            var leTemp = new List<float>();
            var leHumidity = new List<float>();
            long lastKey = relevantData.Last().Key;

            for (int i = 0; i < relevantData.Length; i++)
            {
                var point = relevantData[i];
                from = point.Key;
                if (from < toNextDay)
                {
                    if (point.Value.AttributeValues.TryGetValue(GraphAttribute.HumidityOut, out var humidty))
                    {
                        leHumidity.Add((float)humidty);
                    }

                    if (point.Value.AttributeValues.TryGetValue(GraphAttribute.TemperatureOut, out var temperature))
                    {
                        leTemp.Add((float)temperature);
                    }
                }

                // A bucket closes on the first sample past its end or on the last sample. The
                // sample that closes a bucket by passing its end is taken again for the next one,
                // so it joins its own day even after days with no data.
                if (toNextDay <= from || lastKey == from)
                {
                    // A day with no temperature or no humidity readings produces no entry, so days
                    // can be missing from dayForecasts.
                    if (leTemp.Any() && leHumidity.Any())
                    {
                        var dayWeather = new DayWeather
                        {
                            Date = DateTimeOffset.FromUnixTimeMilliseconds(toNextDay - 24 * 60 * 60 * 1000).Date,
                            TemperatureMax = leTemp.Max(),
                            TemperatureMin = leTemp.Min(),
                            TemperatureMean = leTemp.Sum() / leTemp.Count,
                            HumidityMax = leHumidity.Max(),
                            HumidityMin = leHumidity.Min(),
                            HumidityMean = leHumidity.Sum() / leHumidity.Count
                        };

                        dayForecasts.Add(dayWeather);
                        forecastsIndex++;
                    }

                    leHumidity.Clear();
                    leTemp.Clear();
                    if (toNextDay <= from)
                        i--;
                    toNextDay += 24 * 60 * 60 * 1000;
                }
            }

            // Fewer than three complete days of data gives no result.
            if (dayForecasts.Count < 3)
            {
                Loading = false;
                return null;
            }

            // forecastsIndex equals the number of days added, so suffix 1 is the most recent day,
            // 2 the one before it and 3 the oldest. Adding twelve hours makes the date today
            // before noon and tomorrow from noon on.
            var dayWeatherCurrent = new DayWeather
            {
                Date = DateTime.Now.AddHours(boundaryHour).Date,
                HumidityMax1 = dayForecasts[forecastsIndex - 1].HumidityMax,
                HumidityMax2 = dayForecasts[forecastsIndex - 2].HumidityMax,
                HumidityMax3 = dayForecasts[forecastsIndex - 3].HumidityMax,
                HumidityMin1 = dayForecasts[forecastsIndex - 1].HumidityMin,
                HumidityMin2 = dayForecasts[forecastsIndex - 2].HumidityMin,
                HumidityMin3 = dayForecasts[forecastsIndex - 3].HumidityMin,
                HumidityMean1 = dayForecasts[forecastsIndex - 1].HumidityMean,
                HumidityMean2 = dayForecasts[forecastsIndex - 2].HumidityMean,
                HumidityMean3 = dayForecasts[forecastsIndex - 3].HumidityMean,
                TemperatureMax1 = dayForecasts[forecastsIndex - 1].TemperatureMax,
                TemperatureMax2 = dayForecasts[forecastsIndex - 2].TemperatureMax,
                TemperatureMax3 = dayForecasts[forecastsIndex - 3].TemperatureMax,
                TemperatureMin1 = dayForecasts[forecastsIndex - 1].TemperatureMin,
                TemperatureMin2 = dayForecasts[forecastsIndex - 2].TemperatureMin,
                TemperatureMin3 = dayForecasts[forecastsIndex - 3].TemperatureMin,
                TemperatureMean1 = dayForecasts[forecastsIndex - 1].TemperatureMean,
                TemperatureMean2 = dayForecasts[forecastsIndex - 2].TemperatureMean,
                TemperatureMean3 = dayForecasts[forecastsIndex - 3].TemperatureMean
            };
            Loading = false;
            return dayWeatherCurrent;
        }

        private async Task LoadDataIfNecessaryAsync(int hiveId, long to, long from, bool force)
        {
            // The hive's entry is created on first use, before the semaphore is taken.
            if (!_data.TryGetValue(hiveId, out var hiveData))
            {
                hiveData = new HiveGraphData();
                _data.Add(hiveId, hiveData);
            }

            long refreshToleranceMs = force ? 0 : RefreshToleranceMs;

            await Semaphore.WaitAsync();
            long loadFrom = 0;
            long loadTo = 0;
            // The request reaches older than anything loaded or asked for. If its newer end is
            // also stale the whole window is fetched; otherwise only the part older than what is
            // held is fetched. For a new hive both bounds sit at their extremes, so the whole
            // window is fetched.
            if (to < hiveData.OldestLoadedOrRequested)
            {
                loadFrom = hiveData.MostRecentLoadedOrRequested + refreshToleranceMs < from ? from : hiveData.OldestLoadedOrRequested;
                loadTo = to;
            }
            else if (hiveData.MostRecentLoadedOrRequested + refreshToleranceMs < from)
            {
                // Only the newer end is stale, so the gap from the newest loaded point up to from
                // is fetched.
                loadFrom = from;
                loadTo = hiveData.MostRecentLoaded;
            }

            // loadFrom stays zero when the cache already covers the window.
            if (loadFrom != 0)
            {
                try
                {
                    await LoadNewDataAsync(hiveId, loadTo, loadFrom);
                }
                catch
                {
                    // On failure the semaphore is released and Loading reset before rethrowing, so
                    // the next call is not blocked and the indicator does not stay on.
                    Loading = false;
                    Semaphore.Release();
                    throw;
                }
            }

            Semaphore.Release();
        }

        private async Task LoadNewDataAsync(int hiveId, long to, long from)
        {
            // Pages backwards: each request starts at loadingFrom, and the next one starts just
            // before the oldest point returned. Paging continues until that start is at or before
            // to, or a page comes back empty.
            long loadingFrom = from;
            do
            {
                try
                {
                    var graphAttributes = ((GraphAttribute[])Enum.GetValues(typeof(GraphAttribute))).ToList();
                    // Every GraphAttribute is requested, by its description and separated by
                    // semicolons, whatever the caller will plot.
                    string graphAttributesString = string.Join(";", graphAttributes.Select(a => a.GetDescription()));
                    var data = await _serverClientManager.Client.GetAsync<GraphPointsDto[]>(
                       $"/api/hives/{hiveId}/history?reverse=true&from={loadingFrom}&attributes={graphAttributesString}&limit=10000",
                       new JsonConverter[] { new GraphPointArrayConverter() });
                    if (!data.Any())
                        break;

                    // The first loop walks from the front while points are newer than the newest
                    // stored one, and the second walks from the back while they are older than the
                    // oldest. This matches a newest-first page and skips points inside the stored
                    // range, so SortedList.Add never meets a key it already holds. With an empty
                    // store the first loop takes the whole page and the second adds nothing.
                    long mostRecently = _data[hiveId].MostRecentLoaded;
                    for (int i = 0; i < data.Length && mostRecently < data[i].Time; i++)
                    {
                        _data[hiveId].Data.Add(data[i].Time, data[i]);
                    }

                    long oldest = _data[hiveId].OldestLoaded;
                    for (int i = data.Length - 1; 0 <= i && data[i].Time < oldest; i--)
                    {
                        _data[hiveId].Data.Add(data[i].Time, data[i]);
                    }

                    loadingFrom = data.Last().Time - 1;
                }
                catch (Exception)
                {
                    throw;
                }
            } while (to < loadingFrom);

            // Widening the request bounds marks the span as covered even where the server had no
            // points, so it is not fetched again.
            if (to < _data[hiveId].OldestLoadRequest)
            {
                _data[hiveId].OldestLoadRequest = to;
            }

            if (_data[hiveId].MostRecentLoadRequest < from)
            {
                _data[hiveId].MostRecentLoadRequest = from;
            }
        }
    }
}
