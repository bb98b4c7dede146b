/*
 * Runs pluvio acquisition as a scheduled task. Execute wraps ExecuteTask in a helper that records
 * execution and fault time series, and tracks the outcome in Status. ExecuteTask finds every
 * PluvioSource attached to a scalar time series in the entity store whose connector is this
 * instance. It then asks each of those sources, one after another, to fetch and process its files.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Pluvio
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Execution.TasksManagement;
    using FendaVia.Influx.Radcast.FTP;
    using FendaVia.Influx.Radcast.MeteoFrance.Pluvio.Resources;
    using FendaVia.Influx.TimeSeries;

    [DataContract(Namespace = "http://schemas.fendavia.example/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(PluvioResources), "PluvioConnector")]
    public class PluvioConnector : InfluxDataConnector, IScheduledTask
    {
        #region Private Fields
        private static readonly TraceSource TraceSource = Consts.Create();
        #endregion Private Fields

        #region Public Constructors

        public PluvioConnector()
        {
            // Each new connector starts with its own default scheduler configuration.
            this.InfluxScheduler = new InfluxSchedulerConfiguration();
        }

        #endregion Public Constructors

        #region Public Methods

        public void Execute(IInfluxTaskExecutionContext context)
        { 
            try
            {
                this.Status = ConnectorStatus.Running;
                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context,
                    context1 => this.ExecuteTask(context));
                // Ok is set only when the helper returns; an exception skips this line.
                this.Status = ConnectorStatus.Ok;
            }
            catch (Exception exception)
            {
                // On any failure the progress is closed and Status is set to Faulted, then the
                // exception is rethrown unchanged to the caller.
                context.Progress.ReportEnd();
                this.Status = ConnectorStatus.Faulted;
                throw;
            }
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            var sources = context.EntityStore.Entities
                .OfType<ScalarTimeSeries>().Select(e => e.Source).OfType<PluvioSource>()
                    .Where(es => es.DataConnector == this)
                    .ToArray();
            
            foreach (var source in sources)
            {
                // Sources run in turn; an exception from one stops the rest and reaches the catch
                // in Execute.
                source.ProcessPluvioDataElementAcquisition(context, context.Progress);
            }
        }
        #endregion Public Methods
    }
}
