/*
 * Scheduled connector that runs acquisition for every AromeSource bound to it. Execute marks the
 * connector Processing and runs ExecuteTask through TaskExecutionHelper. It sets Operating on
 * success, or Faulted before rethrowing any exception. ExecuteTask finds its sources by scanning
 * the context's entity store for SpatialTimeSeries whose Source is an AromeSource pointing at this
 * connector, then asks each one in turn to acquire its files.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;

    using Em2s;
    using Em2s.TimeSeries;
    using Execution;
    using Execution.TasksManagement;
    using Influx.Entities;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(Resources.AromeResources), "AromeConnector")]
    public class AromeConnector : InfluxDataConnector, IScheduledTask {
        private static readonly TraceSource TraceSource = Consts.Create();

        public AromeConnector()
        {
            InfluxScheduler = new InfluxSchedulerConfiguration();
        }

        /// <summary>
        /// Explicit interface member that maps IScheduledTask.InfluxScheduler onto the inherited
        /// InfluxScheduler property, which the constructor fills with a default configuration.
        /// </summary>
        InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler { get => this.InfluxScheduler; set => this.InfluxScheduler = value; }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            try
            {
                Status = ConnectorStatus.Processing;
                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context, c =>
                {
                    this.ExecuteTask(context);
                });
                Status = ConnectorStatus.Operating;
            }
            catch (Exception)
            {
                Status = ConnectorStatus.Faulted;
                throw;
            }
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            var timeSerieses = context.EntityStore.Entities
                .OfType<SpatialTimeSeries>().Select(e => e.Source).OfType<AromeSource>()
                .Where(es => es.DataConnector == this)
                .ToArray();

            foreach (var s in timeSerieses)
            {
              // Sources run one after another with no per-source catch, so an exception from one
              // skips the rest and reaches Execute, which marks the connector Faulted.
              s.ProcessAromeDataElementAcquisition(context, context.Progress);
            }
        }
    }
}
