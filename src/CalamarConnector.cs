/*
 * Drives scheduled Calamar acquisition and tracks the outcome in Status. Execute wraps ExecuteTask
 * in the shared helper that records the execution and fault time series. ExecuteTask finds each
 * flat-file or zip Calamar source that a spatial time series links to this connector, and asks
 * each one in turn to acquire its files. The scheduler settings are exposed through the
 * IScheduledTask interface.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Radcast.Calamar;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Calamar
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.CalamarConnector))]
    public class CalamarConnector : InfluxDataConnector, IScheduledTask
    {
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Infos de planification de la synchronisation
        /// </summary>
        InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler
        {
            get => this.InfluxScheduler;
            set => this.InfluxScheduler = value;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public CalamarConnector()
        {
            // Starts with a default scheduler configuration, so the IScheduledTask property has a
            // value before any configuration is applied.
            this.InfluxScheduler = new InfluxSchedulerConfiguration();
        }

        /// <summary>
        /// Effectue la synchronisation du connecteur et l'écriture du rapport d'exécution et du rapport d'erreurs
        /// </summary>
        /// <param name="context">Contexte d'exécution</param>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            try
            {
                this.Status = ConnectorStatus.Unknown;
                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(
                    this,
                    context,
                    (IInfluxTaskExecutionContext c) =>
                    {
                        ExecuteTask(context);
                    });
                this.Status = ConnectorStatus.Succeeded;
            }
            catch (Exception)
            {
                // Any exception, including one from the helper itself, marks the connector Failed
                // and is rethrown unchanged.
                this.Status = ConnectorStatus.Failed;
                throw;
            }
        }

        /// <summary>
        /// Récupère et insère les données des sources Calamar
        /// </summary>
        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            // Only sources reached through SpatialTimeSeries entities whose connector is this
            // instance are kept. Typing both kinds as ICalamarSource lets them share one loop.
            var alwaysUpdateCalamarSources = context.EntityStore.Entities.OfType<SpatialTimeSeries>().Select(e => e.Source).OfType<CalamarSource>().Where(es => es.DataConnector == this).ToArray<ICalamarSource>();
            var zipCalamarSources = context.EntityStore.Entities.OfType<SpatialTimeSeries>().Select(e => e.Source).OfType<CalamarZipSource>().Where(es => es.DataConnector == this).ToArray<ICalamarSource>();

            // Union drops duplicates, so a source shared by several series runs once. An exception
            // from one source stops the remaining ones.
            foreach (var calamarSource in alwaysUpdateCalamarSources.Union(zipCalamarSources))
            {
                calamarSource.ProcessCalamarDataElementAcquisition(context);
            }
        }
    }
}
