using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Radcast.MeteoFrance.ETP
{
    /// <summary>
    /// Stores the data elements
    /// </summary>
    public class EtpData
    {
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public Location Location { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value { get; set; }
    }
}
