/*
 * Collects the parsed grids of every file in one zip under the date read from the zip's name,
 * starting from an empty list.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome
{
    using System;
    using System.Collections.Generic;

    public class AromeForecastGrids
    {
        public AromeForecastGrids(DateTime forecastDate)
        {
            ForecastDate = forecastDate;
            Grids = new List<AromeGrid>();
        }

        public DateTime ForecastDate { get; set; }

        public List<AromeGrid> Grids { get; set; }
    }
}
