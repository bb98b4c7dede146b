/*
 * Runs Météo France ETP acquisition as a scheduled task. Execute marks the connector Connecting,
 * runs ExecuteTask through TaskExecutionHelper, and marks the connector Disconnected once that
 * returns. ExecuteTask finds every scalar time series in the entity store whose source is an
 * EtpSource bound to this connector, and runs each source's download-and-import step in turn. Any
 * exception ends the reported progress, sets the status to ExecutionError and is rethrown to the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Radcast.FTP;
using Em2sLocation = FendaVia.Em2s.Location;

namespace FendaVia.Influx.Radcast.MeteoFrance.ETP
{
    /// <summary>
    /// <see cref="DataConnector"/> specialized on ETP files provided by Météo France.
    /// </summary>
    [DataContract( Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0" )]
    [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "EtpConnector" )]
    public class EtpConnector : InfluxDataConnector, IScheduledTask
    {
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Creates a new <see cref="EtpConnector"/>
        /// </summary>
        public EtpConnector()
            : base()
        {
            // Gives each new connector its own default scheduler configuration, which the explicit
            // IScheduledTask property reads and replaces.
            InfluxScheduler = new InfluxSchedulerConfiguration();
        }

        InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler
        {
            get => this.InfluxScheduler;
            set => this.InfluxScheduler = value;
        }

        /// <summary>
        /// Executes the task. This method is called by the <see cref="TaskScheduler"/>.
        /// </summary>
        /// <param name="context">The current <see cref="IInfluxTaskExecutionContext"/></param>
        public void Execute( IInfluxTaskExecutionContext context )
        {
            try
            {
                Status = ConnectorStatus.Connecting;
                 TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context,
                     c =>
                     {
                         ExecuteTask(context);
                     });

                Status = ConnectorStatus.Disconnected;
            }
            catch( Exception )
            {
                // A failing run may never reach the sources' own ReportEnd calls, so progress is
                // closed here before the status is set and the exception is rethrown.
                context.Progress.ReportEnd();
                Status = ConnectorStatus.ExecutionError;
                throw;
            }
        }

        public void ExecuteTask( IInfluxTaskExecutionContext context )
        {
            // ToArray fixes the list of matching sources before any of them runs, so the loop
            // works on a snapshot; sources tied to other connectors are left out.
            foreach( var source in context.EntityStore.Entities.OfType<ScalarTimeSeries>()
                .Select( e => e.Source ).OfType<EtpSource>().Where( es => es.DataConnector == this ).ToArray() )
            {
                source.ProcessEtpDataElementAcquisition( context, context.Progress );
            }
        }

    }
}
