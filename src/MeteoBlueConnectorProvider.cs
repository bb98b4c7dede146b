using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Abstract Meteoblue Connector Provider.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    public abstract class MeteoBlueConnectorProvider
    {
        /// <summary>
        /// Gets the list of files that has been downloaded.
        /// </summary>
        public abstract List<string> GetFiles(DateTime forecastTime, Location location);

        /// <summary>
        /// Empty the whole Directory may be to make it empty at start of download files script.
        /// </summary>
        public virtual bool EmptyDirectory()
        {
            // By default nothing is deleted and success is reported.
            return true;
        }
    }
}
