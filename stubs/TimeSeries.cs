// Stand-in for the data platform (not the platform itself): time series, their sources and samples.
using FendaVia.Influx;
using FendaVia.Influx.Spatial;

namespace FendaVia.Em2s.TimeSeries
{
    public enum DataSampleQuality
    {
        Good,
        Measured
    }

    public class DataSample<T>
    {
        public DataSample(DateTime time, T value, bool isValid, DataSampleQuality quality)
        {
            Time = time;
            Value = value;
            IsValid = isValid;
            Quality = quality;
        }

        public DateTime Time { get; }

        public T Value { get; }

        public bool IsValid { get; }

        public DataSampleQuality Quality { get; }
    }

    /// <summary>A grid of values, empty (null) where nothing was set.</summary>
    public class SpatialField
    {
        private readonly double?[,,] values;

        public SpatialField(int xLength, int yLength, int zLength = 1)
        {
            values = new double?[xLength, yLength, zLength];
        }

        public int XLength => values.GetLength(0);

        public int YLength => values.GetLength(1);

        public int ZLength => values.GetLength(2);

        public double? this[int x, int y]
        {
            get => values[x, y, 0];
            set => values[x, y, 0] = value;
        }
    }

    public abstract class TimeSeriesBase<T> : InfluxEntity
    {
        private TimeSeriesDataConnectorSource<T> source;

        public Quantity Quantity { get; set; }

        /// <summary>The grid of a spatial series.</summary>
        public SpatialGridInflux SpatialGrid { get; set; }

        /// <summary>The source that feeds the series; it becomes the source's series.</summary>
        public TimeSeriesDataConnectorSource<T> Source
        {
            get => source;
            set
            {
                source = value;
                if (value != null)
                {
                    value.TimeSeries = this;
                }
            }
        }

        protected internal override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            Source?.Validate(context);
        }
    }

    public class SpatialTimeSeries : TimeSeriesBase<SpatialField>
    {
    }

    public class ScalarTimeSeries : TimeSeriesBase<double>
    {
    }

    /// <summary>Keeps the samples it is given, with the forecast reference time of their save.</summary>
    public abstract class TimeSeriesDataConnectorSource<T>
    {
        private readonly List<DataSample<T>> samples = new List<DataSample<T>>();

        public TimeSeriesBase<T> TimeSeries { get; internal set; }

        protected abstract DataConnector DataConnectorCore { get; }

        public IReadOnlyList<DataSample<T>> Samples => samples;

        public DateTime? ForecastReferenceTime { get; private set; }

        /// <summary>The latest sample time saved, or null before the first save.</summary>
        public DateTime? TimeOfLastReceivedValue => samples.Count == 0 ? null : samples.Max(s => s.Time);

        public void SaveDataSamples(IEnumerable<DataSample<T>> dataSamples, DateTime forecastReferenceTime)
        {
            samples.AddRange(dataSamples);
            ForecastReferenceTime = forecastReferenceTime;
        }

        public virtual void Validate(IObjectValidationContext context)
        {
        }
    }
}

namespace FendaVia.Influx.TimeSeries
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;

    public abstract class InfluxTimeSeriesDataConnectorSource<T> : TimeSeriesDataConnectorSource<T>
    {
        [ConfigurationPersistable]
        public double DataScale { get; set; } = 1;

        [ConfigurationPersistable]
        public double DataOffset { get; set; }

        /// <summary>Saves each value as value * DataScale + DataOffset.</summary>
        public void ScaleAndSaveDataSamples(IEnumerable<DataSample<T>> dataSamples, DateTime forecastReferenceTime)
        {
            if (typeof(T) != typeof(double))
            {
                throw new NotSupportedException(typeof(T).Name);
            }

            SaveDataSamples(dataSamples.Select(s => new DataSample<T>(s.Time, (T)(object)(((double)(object)s.Value * DataScale) + DataOffset), s.IsValid, s.Quality)), forecastReferenceTime);
        }
    }

    /// <summary>The source of a series filled by an acquisition that has no connector of its own.</summary>
    public class AcquiredScalarDataSource : TimeSeriesDataConnectorSource<double>
    {
        protected override DataConnector DataConnectorCore => null;
    }

    public static class InfluxDataSampleHelper
    {
        public static DataSample<T> CreateRaw<T>(DateTime time, T value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Good) =>
            new DataSample<T>(time, value, isValid, quality);
    }
}
