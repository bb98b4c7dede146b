/*
 * Runs the scheduled acquisition for one Panthere connector. Execute hands ExecuteTask to
 * TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries as a callback that
 * ignores its argument, and always closes the progress report afterwards. ExecuteTask then runs
 * the acquisition of each Panthere source bound to the connector, one after another.
 */
using System;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Radcast.Panthere.Resources;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Radcast.Panthere
{
    /// <summary>
    ///     Task of a <see cref="InfluxTask"/>
    /// </summary>
    public class PanthereTask : ITask
    {
        private static readonly TraceSource TraceSource = Consts.Create();

        private readonly PanthereConnector connector;

        /// <param name="connector">Panthere connector</param>
        public PanthereTask(PanthereConnector connector)
        {
            this.connector = connector;
        }

        /// <inheritdoc/>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            try
            {
                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(connector, context, c =>
                {
                    ExecuteTask(context);
                });
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                // Runs after success and failure alike, so the progress report is closed even when
                // the helper throws.
                context.Progress.ReportEnd();
            }
        }

        /// <param name="context">Task execution context</param>
        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            // Sources come from spatial time series in the entity store whose data connector is
            // this task's connector. ToArray takes a snapshot before processing, and an exception
            // from one source ends the loop for the remaining ones.
            foreach(PanthereSource source in context.EntityStore.Entities.OfType<SpatialTimeSeries>().Select(e => e.Source).OfType<PanthereSource>().Where(es => es.DataConnector == connector).ToArray())
            {
                source.ProcessPanthereDataElementAcquisition(context, context.Progress);
            }
        }
    }
}
