/*
 * Data connector entity that Panthere sources refer to. It carries the scheduler settings from
 * which PanthereModule registers their acquisition task.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Radcast.Panthere.Resources;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    ///     Panthere connector to <see cref="SpatialField"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(PanthereResources), "PanthereConnector")]
    public class PanthereConnector : InfluxDataConnector
    {
        /// <inheritdoc />
        public PanthereConnector()
        {
            // A new connector starts with a default scheduler configuration; a task is registered
            // only when that configuration is enabled.
            InfluxScheduler = new InfluxSchedulerConfiguration();
        }
    }
}
