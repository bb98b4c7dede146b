using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Radcast.Panthere
{
    /// <summary>
    ///     Panthere zip
    /// </summary>
    public class PanthereZip
    {
        /// <summary>
        ///     Instanciate a zip
        /// </summary>
        /// <param name="forecastDate">Forecast data</param>
        public PanthereZip(DateTime forecastDate)
        {
            ForecastDate = forecastDate;
            Files = new List<PanthereGrid>();
        }

        /// <summary>
        ///     Gets or sets the forecast date
        /// </summary>
        public DateTime ForecastDate { get; set; }

        /// <summary>
        ///     Files in the zip
        /// </summary>
        public List<PanthereGrid> Files { get; set; }
    }
}
