/*
 * Runs a scheduled MeteoBlue import. At load time it collects the spatial time series sources
 * bound to this connector and builds a parser for their model and parameter names. At run time it
 * parses every file the provider returns for each grid cell, then saves the parsed data for each
 * source. Progress runs from 0 to 50 over the cells and from 50 to 100 over the sources. For each
 * source, one model run time is settled across all cells and stamped on the saved samples, while
 * MeteoBlueSource binds a time series to this connector, a parameter and a model name.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Influx.Radcast.MeteoBlue.Resources;
    using FendaVia.Influx.Entities;
    using Newtonsoft.Json.Linq;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Spatial;
    using FendaVia.Influx.TimeSeries;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Execution.TasksManagement;
    using Lordetro.Em2s.Application.TimeSeries;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [KnownType(typeof(MeteoBlueConnector))]
    [LocalizableDisplayName(typeof(MeteoBlueResources), "MeteoBlueConnector")]
    public class MeteoBlueConnector : InfluxDataConnector, IScheduledTask
    {
        // Private Fields
        private static readonly TraceSource TraceSource = Consts.Create();
        /// <summary>
        /// Created in OnInitializing, so initialization must have run before ExecuteTask.
        /// </summary>
        private MeteoBlueFileParser parser;
        private List<MeteoBlueSource> sources;
        /// <summary>
        /// Filled from the sources in OnInitializing and handed to the parser, which stores only
        /// these names.
        /// </summary>
        private readonly HashSet<string> models;
        private readonly HashSet<string> parameters;

        /// <summary>
        /// Explicit interface implementation exposing the inherited scheduler setting to the
        /// scheduling interface.
        /// </summary>
        InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler
        {
            get => this.InfluxScheduler;
            set => this.InfluxScheduler = value;
        }

        public MeteoBlueConnector()
        {
            this.InfluxScheduler = new InfluxSchedulerConfiguration();
            this.models = new HashSet<string>();
            this.parameters = new HashSet<string>();
            this.GridReference = new EntityReference<SpatialGridInflux>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlueResources), "Provider")]
        public MeteoBlueConnectorProvider Provider { get; set; }

        public SpatialGridInflux Grid
        {
            get => this.GridReference.Instance;
            set => this.GridReference.Instance = value;
        }

        /// <summary>
        /// Persisted under the name "Grid" as an entity reference; the public Grid property reads
        /// and writes its instance.
        /// </summary>
        [DataMember(Name = "Grid")]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlueResources), "Grid")]
        private EntityReference<SpatialGridInflux> GridReference { get; set; }

        /// <inheritdoc />
        public void Execute(IInfluxTaskExecutionContext context)
        {
            try
            {
                // Status moves to InProgress, then to Success or Failed; a failure is recorded and
                // then rethrown.
                this.Status = ConnectorStatus.InProgress;

                // The actual work runs as a callback into ExecuteTask passed to this helper.
                TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context, _ => ExecuteTask(context));

                this.Status = ConnectorStatus.Success;
            }
            catch (Exception)
            {
                this.Status = ConnectorStatus.Failed;
                throw;
            }
            finally
            {
                // Runs on success, failure or cancellation: progress is ended and the provider's
                // EmptyDirectory is called again.
                context.Progress.ReportEnd();
                Trace.TraceInformation(MeteoBlueResources.ProgressEnd);

                Provider.EmptyDirectory();
            }
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            // Work happens only when the provider's EmptyDirectory returns true; otherwise the run
            // does nothing.
            if (Provider.EmptyDirectory())
            {
                var currentTime = context.CurrentTime;

                // A new parse store is created on every run, so results from a previous run are
                // not carried over.
                this.parser.InitializeParse();
                context.CancellationToken.ThrowIfCancellationRequested();

                context.Progress.ReportOperation(MeteoBlueResources.ProgressParseData);
                Trace.TraceInformation(MeteoBlueResources.ProgressParseData);

                var cellProcessed = 0;
                var cellCount = Grid.Cells.Length;
                TraceSource.TraceVerbose($"Parsing {cellCount} cells.");
                foreach (var cell in Grid.Cells)
                {
                    // Parsing fills the first half of progress: with 4 cells, starting the third
                    // cell reports 2 * 50 / 4 = 25. An empty grid skips the loop, so the division
                    // is never reached.
                    context.Progress.ReportProgress(cellProcessed * 50d / cellCount);
                    // Files are requested by run time and cell center; a cell with no files adds
                    // nothing but still counts toward progress.
                    foreach (var file in Provider.GetFiles(currentTime, cell.Center))
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();
                        this.parser.ProcessCell(file, cell);
                    }

                    cellProcessed++;
                }

                var parserResult = parser.GetParseResult();

                context.Progress.ReportOperation(MeteoBlueResources.ProgressSaveData);
                Trace.TraceInformation(MeteoBlueResources.ProgressSaveData);

                var progress = 0;
                var sourceCount = this.sources.Count;
                // The dispatcher is disposed when saving ends, including after cancellation.
                using (var dispatcher = context.ComputeDispatcherFactory.Create("MeteoBlue Saving"))
                {
                    foreach (var meteoBlueSource in this.sources)
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();
                        // Saving fills the second half: with 4 sources, the second source reports
                        // 50 + 1 * 50 / 4 = 62.5.
                        context.Progress.ReportProgress(50d + (progress * 50d / sourceCount));
                        TraceSource.TraceVerbose($"Saving for model: {meteoBlueSource.ModelName}, parameter: {meteoBlueSource.Parameter}.");
                        SaveDataIntoTimeSeries(parserResult, meteoBlueSource, dispatcher);
                        progress++;
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void OnInitializing(ISimulationLoadingContext context)
        {
            base.OnInitializing(context);

            // Keeps only the sources of spatial time series in the loading context whose connector
            // is this instance.
            this.sources = context.Entities
                .OfType<SpatialTimeSeries>()
                .Select(ts => ts.Source)
                .OfType<MeteoBlueSource>()
                .Where(s => s.DataConnector == this)
                .ToList();

            foreach (var source in this.sources)
            {
                this.models.Add(source.ModelName);
                this.parameters.Add(source.Parameter.ParameterName);
            }

            // The parser receives these sets by reference along with the grid, so it is built
            // after they are filled.
            this.parser = new MeteoBlueFileParser(this.Grid, this.models, this.parameters);
        }

        private void SaveDataIntoTimeSeries(MeteoBlueMultiModel multiModelData, MeteoBlueSource source, IComputeDispatcher dispatcher)
        {
            var modelData = multiModelData.GetModelData(source.ModelName);
            var allMetaData = multiModelData.GetAllMetaData();
            // The aggregated run time is marked as UTC without converting its value.
            var modelRunUtc = DateTime.SpecifyKind(this.GetAggregatedModelRunTime(allMetaData, source.ModelName), DateTimeKind.Utc);
            // A source is skipped when its model has no data or no cell reported a run time for
            // it, because the run time then stays at DateTime.MinValue.
            if (modelData != null && modelRunUtc > DateTime.MinValue)
            {
                var parameterData = modelData.GetParameterData(source.Parameter.ParameterName);
                if (parameterData != null)
                {
                    // Builds one sample per stored time step, each holding the full grid for that
                    // step; time steps are marked UTC without conversion.
                    var dataSamples = new List<DataSample<SpatialField>>();

                    foreach (var date in parameterData.TimeSteps)
                    {
                        var spatialField = parameterData.GetSpatialData(date);
                        var dataSample = InfluxDataSampleHelper.CreateRaw<SpatialField>(DateTime.SpecifyKind(date, DateTimeKind.Utc), spatialField);
                        dataSamples.Add(dataSample);
                    }

                    // The same samples are saved on the source and appended to the dispatcher for
                    // the source's time series, both with the model run time.
                    source.SaveDataSamples(dataSamples, modelRunUtc);
                    dispatcher.AppendObservedAndForecastCompute(dataSamples, modelRunUtc, source.TimeSeries);
                }
            }
        }

        /// <summary>
        /// Settles one run time for a model across all cells: only the first match per cell counts,
        /// equal times are skipped, and differing times log a warning while the latest wins.
        /// Example: cells reporting 06:00, 06:00 and 12:00 give 12:00 with one warning; no match
        /// anywhere gives DateTime.MinValue.
        /// </summary>
        private DateTime GetAggregatedModelRunTime(Dictionary<SpatialCell, MeteoBlueMetaData> allMetadata, string modelName)
        {
            var dateTime = DateTime.MinValue;
            foreach (var metaData in allMetadata.Values)
            {
                // the core aggregation is taking distinct EntryValue that can be more than one. 
                // therefore we have securize only one summary with the correct model name. 
                var entry = metaData.ModelInformations
                                          .Where(x => x.ModelName == modelName)
                                          .FirstOrDefault();
                if (entry != null)
                {
                    if (dateTime != DateTime.MinValue)
                    {
                        if (dateTime == entry.ModelRunUtc)
                            continue;
                        else
                            TraceSource.TraceWarning($"Model run time for {modelName} is different between cells!");
                    }
                    if (entry.ModelRunUtc > dateTime)
                        dateTime = entry.ModelRunUtc;
                }
            }

            return dateTime;
        }
    }

    /// <summary>
    /// Provide a MeteoBlue TimeSeriesSource to handle message.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(MeteoBlueResources), "MeteoBlueSource")]
    public class MeteoBlueSource : TimeSeriesDataConnectorSource<SpatialField>
    {
        public MeteoBlueSource()
        {
            this.MeteoBlueConnectorReference = new EntityReference<MeteoBlueConnector>();
            this.MeteoBlueParameterReference = new EntityReference<MeteoBlueParameter>();
        }

        public MeteoBlueConnector DataConnector
        {
            get => this.MeteoBlueConnectorReference.Instance;
            set => this.MeteoBlueConnectorReference.Instance = value;
        }

        public MeteoBlueParameter Parameter
        {
            get => this.MeteoBlueParameterReference.Instance;
            set => this.MeteoBlueParameterReference.Instance = value;
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(MeteoBlueResources), "ModelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// The base class reads the connector through this override.
        /// </summary>
        protected override DataConnector DataConnectorCore => this.DataConnector;

        [DataMember(Name = "MeteoBlueConnector")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlueResources), "MeteoBlueEntity")]
        private EntityReference<MeteoBlueConnector> MeteoBlueConnectorReference { get; set; }

        [DataMember(Name = "MeteoBlueParameter")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlueResources), "MeteoBlueParameter")]
        private EntityReference<MeteoBlueParameter> MeteoBlueParameterReference { get; set; }

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // The check runs only when a connector and its grid are set; a time series on any
            // other grid is reported as a bad configuration.
            if ((this.DataConnector != null) &&
                (this.DataConnector.Grid != null) &&
                (this.TimeSeries.SpatialGrid != this.DataConnector.Grid))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.BadConfiguration, MeteoBlueResources.GridNotTheSameError));
            }
        }
    }
}
