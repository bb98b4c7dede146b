/*
 * Turns one downloaded zip into stored forecast data. The reader parses the zip, the samples are
 * saved on the source's time series under the forecast date, and a compute dispatcher is fed the
 * same samples. A null from the reader means the file name held no parsable timestamp; nothing is
 * saved and null is returned.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome {
    using System;

    using Em2s.TimeSeries;
    using Execution;
	using Lordetro.Em2s.Application.TimeSeries;

    public class AromeFileAcquirer : IAromeFileAcquirer
    {
        private readonly IAromeFileReader aromeFileReader;

        public AromeFileAcquirer() : this(new AromeFileReader())
        {
        }

        internal AromeFileAcquirer(IAromeFileReader aromeFileReader)
        {
            this.aromeFileReader = aromeFileReader;
        }

        public DateTime? Acquire(string fileName, AromeSource source, IComputeDispatcherFactory dispatcherFactory)
        {
            var forecastData = this.aromeFileReader.ProcessZip(fileName, source);

            if (forecastData == null)
                return null;

            source.TimeSeries.Source.SaveDataSamples(forecastData.Samples, forecastData.ForecastDate);

            using (var dispatcher = dispatcherFactory.Create("Arome"))
            {
                dispatcher.AppendObservedAndForecastCompute(forecastData.Samples, forecastData.ForecastDate,
                    source.TimeSeries);
            }

            // The returned date already includes the source's TimeOffsetSeconds, applied by the
            // reader.
            return forecastData.ForecastDate;
        }
    }
}
