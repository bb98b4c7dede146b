/*
 * Scheduled connector that fetches forecast files over FTP, reads each into samples and stores
 * them in the precipitation time series of a configured weather station. Execute tracks the
 * connector status and delegates to ExecuteTask. ExecuteTask picks a start date from
 * LastAcquisitionDate, bounded by MaximumAcquisitionHistory, then lists newer files and downloads
 * them to the temp directory. It saves every file newer than a running date, then persists the
 * advanced LastAcquisitionDate and deletes the processed local copies. OnSave makes sure the
 * station has a precipitation series with a source, which ExecuteTask casts and writes into, and
 * OnValidate requires the station reference.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.Radcast.FTP;
using FendaVia.Influx.Radcast.MeteoFrance.WeatherForecast.File;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Radcast.MeteoFrance;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
[LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.WeatherForecastConnector))]
public class WeatherForecastConnector : InfluxDataConnector, IScheduledTask
{
    private static readonly TraceSource TraceSource = Consts.Create();

    private IFTPProvider provider;

    /// <summary>
    /// Defaults: an empty station reference, a fresh scheduler configuration, an FTP provider and a
    /// three-hour history window.
    /// </summary>
    public WeatherForecastConnector()
    {
        WeatherStationReference = new EntityReference<WeatherStation>();
        InfluxScheduler = new InfluxSchedulerConfiguration();
        provider = new FTPProvider();
        MaximumAcquisitionHistory = TimeSpan.FromHours(3);
    }

    /// <summary>
    /// Deserialization skips the constructor, so the provider is created here.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        provider = new FTPProvider();
    }

    #region  Test Connector parameters

    /// <summary>
    ///     Maximum duration of the acquisition history
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.MaximumAcquisitionHistory))]
    public TimeSpan MaximumAcquisitionHistory { get; set; }

    /// <summary>
    ///     Url to the server producing data
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.Url))]
    public string Url { get; set; }


    /// <summary>
    ///     True to use proxy configuration
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.UseProxy))]
    public bool UseProxy { get; set; }

    /// <summary>
    ///     User name of the account to be used to connect to the source
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.UserName))]
    public string Username { get; set; }

    /// <summary>
    ///     Password of the account to be used to connect to the source
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.Password))]
    public string Password { get; set; }

    /// <summary>
    ///     True to use SSL(FTPS).
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.UseSsl))]
    public bool UseSsl { get; set; }


    #endregion

    /// <summary>
    /// Explicit interface implementation that forwards to the connector's InfluxScheduler property,
    /// so the scheduler reads and writes the same configuration object.
    /// </summary>
    InfluxSchedulerConfiguration IScheduledTask.InfluxScheduler
    {
        get => InfluxScheduler;
        set => InfluxScheduler = value;
    }

    /// <summary>
    ///     Date of the last acquired data
    /// </summary>
    [ExecutionPersistable]
    public DateTime? LastAcquisitionDate { get; set; }

    /// <summary>
    ///     Filter applied to the names of the files to retrieve
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.FileNameFilter))]
    public string FileNameFilter { get; set; }

    /// <summary>
    /// Reads and writes through the persisted reference, so setting the station also changes what
    /// is serialized.
    /// </summary>
    public WeatherStation WeatherStation
    {
        get => WeatherStationReference.Instance;
        set => WeatherStationReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the data member name WeatherStation, so the stored key matches the public
    /// property rather than this private one.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = nameof(WeatherStation))]
    [LocalizableDisplayName(typeof(MeteoFranceResourcesUI), nameof(MeteoFranceResourcesUI.WeatherStation))]
    private EntityReference<WeatherStation> WeatherStationReference { get; set; }

    /// <summary>
    /// Status is Working while the task runs and Running after success. Any exception sets InError
    /// and is rethrown unchanged.
    /// </summary>
    public void Execute(IInfluxTaskExecutionContext context)
    {
        try
        {
            Status = ConnectorStatus.Working;
            TaskExecutionHelper.ExecuteConnectorAndSaveExecutionAndFaultTimeSeries(this, context, c =>
            {
                ExecuteTask(context);
            });
            Status = ConnectorStatus.Running;
        }
        catch (Exception)
        {
            Status = ConnectorStatus.InError;
            throw;
        }
    }

    public void ExecuteTask(IInfluxTaskExecutionContext context)
    {
        // Start date: take LastAcquisitionDate when set, but never earlier than now minus the
        // history window. Example with the 3-hour default at 12:00: no last date gives 09:00, a
        // last date of 10:30 stays 10:30, and 07:00 is raised to 09:00.
        DateTime lastDate = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
        if (LastAcquisitionDate != null)
        {
            lastDate = LastAcquisitionDate.Value;
        }

        DateTime maxDate = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
        if (lastDate < maxDate)
        {
            lastDate = maxDate;
        }

        // no data should be more recent than 10 minutes in the past
        if (lastDate > DateTimeHelper.UtcNowInSeconds)
        {
            // A last date in the future is pulled back to ten minutes before now.
            lastDate = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
        }

        // Set once any file is saved; it gates persisting LastAcquisitionDate.
        bool retrievedData = false;

        TaskProgress parentProgress = context.Progress;
        string operation = string.Format(FTPResourceUI.RetrievingFiles, Url);
        // Two subtasks of weight 1: one for retrieval, ended after the download, and one for
        // per-file processing and deletion.
        TaskProgress subProgress = parentProgress.CreateSubTask(operation, 1);

        TaskProgress processingFileProgressTask = parentProgress.CreateSubTask(MeteoFranceResourcesUI.ProcessingFile, 1);

        TraceSource.TraceInformation(operation);
        FTPContext ftpContext = new FTPContext(Username, Password, Url, UseSsl, context, parentProgress, UseProxy);
        // Only files the provider matches against lastDate and FileNameFilter are downloaded. The
        // returned local paths drive the loop below and the later deletion.
        List<FtpFile> files = provider.GetFiles(ftpContext, lastDate, FileNameFilter);
        List<string> fileNames = provider.DownloadFilesTo(ftpContext, files, InfluxEnvironment.TempDirectory, true);

        subProgress.ReportEnd();

        List<string> processFiles = new List<string>();

        int current = 0;
        foreach (string fileName in fileNames)
        {
            string filesProcessingOperation = string.Format(MeteoFranceResourcesUI.ProcessingFile, fileName);

            // Per-file progress spans 0 to 95 percent before each file. With 4 files it reports 0,
            // 23.75, 47.5 and 71.25.
            double percentComplete = (current * 95.0) / fileNames.Count;
            processingFileProgressTask.ReportProgress(percentComplete, filesProcessingOperation);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, filesProcessingOperation);
            WeatherForecastFile file = WeatherForecastFileReader.ProcessFile(fileName);
            if (file == null)
            {
                TraceSource.TraceWarning(MeteoFranceResourcesUI.IncompleteFile, fileName);
                // A file the reader returns as null stops the whole loop. That file and any later
                // ones are neither saved nor deleted.
                break;
            }

            // Only files strictly newer than the running lastDate are stored. Because lastDate
            // advances after each save, a later file with an older retrieval date is skipped.
            if (file.RetrievalDate > lastDate)
            {
                using (var computeDispatcher =
                       context.ComputeDispatcherFactory.Create("Weather Forecast Connector"))
                {
                    // A connector-type source scales the samples before saving them, and any other
                    // source saves them as is. Both use the retrieval date converted to UTC. The
                    // cast relies on OnSave having created the series and its source.
                    if (((TimeSeriesBase<double>) WeatherStation.PrecipitationTimeSeries).Source is InfluxTimeSeriesDataConnectorSource<double> influxSource)
                    {
                        influxSource.ScaleAndSaveDataSamples(file.Datas, file.RetrievalDate.ToUniversalTime());
                    }
                    else
                    {
                        ((TimeSeriesBase<double>) WeatherStation.PrecipitationTimeSeries).Source.SaveDataSamples(file.Datas,
                            file.RetrievalDate.ToUniversalTime());
                    }

                    // The dispatcher is created per file and disposed once the compute for these
                    // samples is appended.
                    computeDispatcher.AppendObservedAndForecastCompute(file.Datas, file.RetrievalDate.ToUniversalTime(),
                        WeatherStation.PrecipitationTimeSeries);
                }

                // The retrieval date is marked as UTC without shifting its clock value and becomes
                // the bound for the next file.
                lastDate = DateTime.SpecifyKind(file.RetrievalDate, DateTimeKind.Utc);

                retrievedData = true;
            }

            // Skipped older files are still recorded here, so they are deleted with the saved
            // ones.
            processFiles.Add(fileName);
            current++;
            // Overall progress moves from 50 to 90 percent after each file. With 4 files it
            // reports 60, 70, 80 and 90.
            parentProgress.ReportProgress(50 + current * 40.0 / fileNames.Count,
                string.Format(MeteoFranceResourcesUI.FileProcessed, fileName));
        }

        // The acquisition date is rounded to whole seconds and saved through the execution
        // repository only when at least one file was stored. Otherwise the next run starts from
        // the same bound.
        if (retrievedData)
        {
            IExecutionRepository executionRepository = context.EntityStore.GetService<IExecutionRepository>();
            LastAcquisitionDate = lastDate.RoundToSeconds();
            executionRepository.Save(this);
        }

        string deletingFilesTitle = string.Format(MeteoFranceResourcesUI.DeletingFiles);
        processingFileProgressTask.ReportOperation(deletingFilesTitle);
        TraceSource.TraceInformation(deletingFilesTitle);
        // Only paths recorded during the loop are deleted, and the existence check tolerates files
        // already gone.
        foreach (string fileName in processFiles)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        processingFileProgressTask.ReportEnd();
        parentProgress.ReportEnd();
    }

    /// <summary>
    ///     Override configuration hook
    /// </summary>
    /// <param name="context"></param>
    protected override void OnSave(IEntitySavingContext context)
    {
        // When a station is referenced, the stored entity is loaded and given a scalar
        // precipitation series and an acquired data source if either is missing. Execute later
        // casts and writes into both.
        base.OnSave(context);

        // Creates time series on entity save
        if (WeatherStationReference.Id != null)
        {
            var repository = context.Repository;
            WeatherStation entity = repository.Get<WeatherStation>(WeatherStationReference.Id.Value);
            if (entity.PrecipitationTimeSeries == null)
            {
                entity.PrecipitationTimeSeries = new ScalarTimeSeries();
            }

            if (((TimeSeriesBase<double>) entity.PrecipitationTimeSeries).Source == null)
            {
                ((TimeSeriesBase<double>) entity.PrecipitationTimeSeries).Source = new AcquiredScalarDataSource();
            }

            // The station is updated even when nothing was added.
            repository.Update(entity);
        }
    }

    /// <summary>
    ///     Override configuration validation
    /// </summary>
    /// <param name="context"></param>
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        // Validation rejects a connector without a weather station, which ExecuteTask dereferences
        // on every saved file.
        context.CheckEntityReferenceIsNotNull(this, WeatherStationReference);
    }
}
