/*
 * Holds the samples read from one zip and the forecast date they belong to, already shifted by the
 * source's offset; the acquirer saves and dispatches both together.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome
{
    using System;
    using System.Collections.Generic;

    using Em2s.TimeSeries;

    public class AromeForecastData
    {
        public IReadOnlyList<DataSample<SpatialField>> Samples { get; set; }

        public DateTime ForecastDate { get; set; }

        public AromeForecastData(IReadOnlyList<DataSample<SpatialField>> samples, DateTime forecastDate)
        {
            Samples = samples;
            ForecastDate = forecastDate;
        }
    }
}
