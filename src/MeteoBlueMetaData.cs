/*
 * Holds the metadata read from one MeteoBlue file for one cell, including a list pairing each
 * model name with its run time, which the connector compares across cells.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class holding the MeteoBlue forecasts metadata
    /// </summary>
    internal class MeteoBlueMetaData
    {
        // MetaData properties
        internal string Name { get; set; }

        /// <summary>
        /// Defaults to an empty Location, which the parser replaces.
        /// </summary>
        internal Location Location { get; set; } = new Location();

        internal int Height { get; set; }

        internal string TimezoneAbbreviation { get; set; }

        internal double UtcTimeOffset { get; set; }

        internal List<ModelInformation> ModelInformations { get; set; }
    }

    internal class ModelInformation
    {
        internal string ModelName { get; set; }

        internal DateTime ModelRunUtc { get; set; }
    }
}
