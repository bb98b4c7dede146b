/*
 * Configures and runs acquisition for one time series from an FTP server. The DataMember
 * properties hold connection, filter, time-window and grid-orientation settings, and Validate
 * checks them. ProcessAromeDataElementAcquisition picks a start time, then lists files through the
 * provider with that start and FileNameFilter and downloads them to the temp directory. Each file
 * goes to the acquirer, and processed files are then moved to ExportFolder or deleted. If
 * processing throws, every downloaded file is deleted and the exception is rethrown.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Em2s;
    using Em2s.Configuration;
    using Em2s.TimeSeries;
    using System.IO;

    using Execution;
    using FTP;
    using Influx.Entities;
    using Influx.TimeSeries;
    using System.Diagnostics;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(Resources.AromeResources), "AromeSource")]
    public class AromeSource : InfluxTimeSeriesDataConnectorSource<SpatialField> {
        private static readonly TraceSource TraceSource = Consts.Create();
        private IFTPProvider provider;
        private IAromeFileAcquirer aromeFileAcquirer;

        public AromeSource()
        {
            DataConnectorReference = new EntityReference<AromeConnector>();
            // Default look-back when no value has been received; it also caps how far back any run
            // starts.
            MaximumAcquisitionHistory = TimeSpan.FromHours(3);
            provider = new FTPProvider();
            UseSsl = false;
            // Added to the timestamp in each zip name by the reader; the default moves that time
            // back one hour.
            TimeOffsetSeconds = -3600;
            aromeFileAcquirer = new AromeFileAcquirer();
        }

        /// <summary>
        /// Deserialization skips the constructor, so the provider and the acquirer are created here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            provider = new FTPProvider();
            aromeFileAcquirer = new AromeFileAcquirer();
        }

        /// <summary>
        /// Reads and writes through the serialized reference, which the constructor creates empty.
        /// </summary>
        public AromeConnector DataConnector { get => DataConnectorReference.Instance; set => DataConnectorReference.Instance = value; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "UseProxy")]
        [ConfigurationPersistable]
        [DataMember]
        public bool
            UseProxy { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "Url")]
        [ConfigurationPersistable]
        [DataMember]
        public string Url { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "Username")]
        [ConfigurationPersistable]
        [DataMember]
        public string Username { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "Password")]
        [ConfigurationPersistable]
        [DataMember]
        public string Password { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "ExportFolder")]
        [ConfigurationPersistable]
        [DataMember]
        public string ExportFolder { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "Export")]
        [ConfigurationPersistable]
        [DataMember]
        public bool Export { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "FileNameFilter")]
        [ConfigurationPersistable]
        [DataMember]
        public string FileNameFilter { get; set; }

        /// <summary>
        /// Passed to the unzip step for each zip, whereas FileNameFilter goes to the FTP listing.
        /// </summary>
        [LocalizableDisplayName(typeof(Resources.AromeResources), "GridNameFilter")]
        [ConfigurationPersistable]
        [DataMember]
        public string GridNameFilter { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "MaximumAcquisitionHistory")]
        [PositiveValue(false)]
        [ConfigurationPersistable]
        [DataMember]
        public TimeSpan MaximumAcquisitionHistory { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "TimeOffsetSeconds")]
        [ConfigurationPersistable]
        [DataMember]
        public int TimeOffsetSeconds { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "UseSsl")]
        [ConfigurationPersistable]
        [DataMember]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Both invert flags are applied by the reader after its own row flip; each one mirrors the
        /// grid along one axis.
        /// </summary>
        [LocalizableDisplayName(typeof(Resources.AromeResources), "InvertTopBottom")]
        [ConfigurationPersistable]
        [DataMember]
        public bool InvertTopBottom { get; set; }

        [LocalizableDisplayName(typeof(Resources.AromeResources), "InvertLeftRight")]
        [ConfigurationPersistable]
        [DataMember]
        public bool InvertLeftRight { get; set; }


        protected override DataConnector DataConnectorCore
        {
            get
            {
                return DataConnector;
            }
        }

        /// <summary>
        /// Serialized under the member name DataConnector; the public property of that name reads
        /// and writes its Instance.
        /// </summary>
        [LocalizableDisplayName(typeof(Resources.AromeResources), "DataConnector")]
        [ConfigurationPersistable]
        [DataMember(Name = "DataConnector")]
        private EntityReference<AromeConnector> DataConnectorReference
        {
            get;
            set;
        }

        /// <summary>
        /// Reports problems as errors instead of throwing: the connector reference must be set,
        /// ExportFolder is required only when Export is on, and Url must not be blank.
        /// </summary>
        public override void Validate(IObjectValidationContext context) {
            base.Validate(context);

            context.CheckEntityReferenceIsNotNull(this, this.DataConnectorReference);

            if (Export && string.IsNullOrWhiteSpace(ExportFolder))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationFailed, "If the results must be exported the output directory must be set"));
            }
            if (string.IsNullOrWhiteSpace(Url))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationFailed, "The url must be set"));
            }
        }

        /// <summary>
        /// Runs one acquisition pass; the connector's ExecuteTask calls it once per source.
        /// </summary>
        internal void ProcessAromeDataElementAcquisition(IInfluxTaskExecutionContext context, TaskProgress task)
        {

            // Example with the default three hours at 12:00: with no earlier value the start is
            // 09:00; a last value of 07:00 is raised to 09:00; 11:30 is kept; a future value such
            // as 12:05 gives 11:50.
            var start = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            if (TimeOfLastReceivedValue != null)
            {
                start = TimeOfLastReceivedValue.Value;
            }
            var maxHistoryAcquisitionStart = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            if (start < maxHistoryAcquisitionStart)
            {
                start = maxHistoryAcquisitionStart;
            }

            if (start > DateTimeHelper.UtcNowInSeconds)
            {
                start = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
            }

            var taskMessage = string.Format(FTPResourceUI.RetrievingFiles, Url);
            // One sub-task covers listing and downloading and the other covers processing; each is
            // ended separately.
            var taskFileQuery = task.CreateSubTask(taskMessage, 1);
            var taskFileProcess = task.CreateSubTask(Resources.AromeResources.ProcessingFiles, 1);

            TraceSource.TraceInformation(taskMessage);

            var fTPContext = new FTPContext(Username, Password, Url, UseSsl, context, taskFileQuery, UseProxy);
            // The same context is reused for the download, so both steps use the same credentials,
            // server, SSL and proxy settings.
            var fileList = provider.GetFiles(fTPContext, start, FileNameFilter);

            task.ReportProgress(20, string.Format(Resources.AromeResources.QueryingFiles, fileList.Count));
            TraceSource.TraceInformation(string.Format(Resources.AromeResources.QueryingFiles, fileList.Count));

            var localFiles = provider.DownloadFilesTo(fTPContext, fileList, InfluxEnvironment.TempDirectory, false);
            taskFileQuery.ReportEnd();

            var toDeletes = new List<string>();
            var currentDatainprogress = 0;
            try
            {
                // toDeletes records only files the acquirer accepted, so the export or delete step
                // below touches nothing else.
                foreach (var localFile in localFiles)
                {
                    var message = string.Format(Resources.AromeResources.ProcessingFile, localFile);
                    // Sub-task progress before each file: with 4 files, the third starts at 2 * 95
                    // / 4 = 47.5.
                    var progress = currentDatainprogress * 95d / localFiles.Count;
                    taskFileProcess.ReportProgress(progress, message);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, message);
                    var lastAcquisitionDate = aromeFileAcquirer.Acquire(localFile, this, context.ComputeDispatcherFactory);
                    // A null result stops the loop, so that file and any later ones are not added
                    // to toDeletes and are neither moved nor deleted by the steps below.
                    if (lastAcquisitionDate == null)
                    {
                        TraceSource.TraceWarning(Resources.AromeResources.IncompleteFile, localFile);
                        break;
                    }

                    if (lastAcquisitionDate > start)
                    {
                        start = DateTime.SpecifyKind(lastAcquisitionDate.Value, DateTimeKind.Utc);
                    }

                    toDeletes.Add(localFile);
                    currentDatainprogress++;
                    // This uses integer arithmetic on the parent task: with 3 files, finishing the
                    // first reports 50 + 40 / 3 = 63, and the last reports 90. An empty download
                    // list skips the loop, so there is no division by zero.
                    task.ReportProgress(50 + (currentDatainprogress * 40 / localFiles.Count), string.Format(Resources.AromeResources.FileProcessed, localFile));
                }

                // Only files that were fully processed are moved. A file whose name already exists
                // in the export folder is deleted from temp rather than overwritten.
                if (Export && !string.IsNullOrWhiteSpace(ExportFolder))
                {
                    var messageArchivage = string.Format(Resources.AromeResources.Archiving);

                    taskFileProcess.ReportOperation(messageArchivage);
                    TraceSource.TraceInformation(messageArchivage);

                    foreach (var toDelete in toDeletes)
                    {
                        // A file already gone from temp is skipped.
                        if (File.Exists(toDelete))
                        {
                            var fileInfo = new FileInfo(toDelete);
                            var destFileName = Path.Combine(ExportFolder, fileInfo.Name);
                            if (!File.Exists(destFileName))
                            {
                                File.Move(toDelete, destFileName);
                            }
                            else
                            {
                                File.Delete(toDelete);
                            }
                        }
                    }
                }
                else
                {
                    // Runs when Export is off or ExportFolder is blank, in which case processed
                    // files are only removed from temp.
                    var messageSupression = string.Format(Resources.AromeResources.Deleting);

                    taskFileProcess.ReportOperation(messageSupression);
                    TraceSource.TraceInformation(messageSupression);

                    foreach (var toDelete in toDeletes)
                    {
                        if (File.Exists(toDelete))
                        {
                            File.Delete(toDelete);
                        }
                    }
                }

                // Reached only when processing and cleanup succeed; the catch rethrows without
                // ending the tasks.
                taskFileProcess.ReportEnd();
                task.ReportEnd();

            }
            catch (Exception)
            {
                //En cas d'erreur, on supprime les fichiers déjà téléchargé, car on les analysera après le lancement suivant, ne sachant pas où sont arrivées les anomalies du traitement précédent
                foreach (var localFile in localFiles)
                {
                    if (File.Exists(localFile))
                    {
                        File.Delete(localFile);
                    }
                }
                // Rethrows after cleanup so the connector still sees the failure and marks itself
                // Faulted.
                throw;
            }
        }
    }
}
