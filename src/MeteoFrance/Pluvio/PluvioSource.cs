/*
 * Configures and runs one pluvio feed for a PluvioConnector. It lists files on an FTP server,
 * downloads them to the temp directory and passes each to PluvioFileReader to save samples for its
 * PosteFilter. Afterwards it either archives the downloaded copies to ExportFolder or deletes
 * them. The settings are serializable data members checked by Validate. The FTP provider is not
 * serialized, so it is created both by the constructor and before deserialization fills the
 * object.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Pluvio
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Radcast.FTP;
    using FendaVia.Influx.Radcast.MeteoFrance.Pluvio.Resources;
    using FendaVia.Influx.TimeSeries;

    [DataContract(Namespace = "http://schemas.fendavia.example/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(PluvioResources), "PluvioSource")]
    public class PluvioSource : InfluxTimeSeriesDataConnectorSource<double>
    {
        #region Private Fields

        private static readonly TraceSource TraceSource = Consts.Create();
        /// <summary>
        /// Not a data member, so it would be absent after deserialization until OnDeserializing
        /// rebuilds it.
        /// </summary>
        private IFTPProvider provider;

        #endregion Private Fields

        #region Public Constructors

        public PluvioSource()
        {
            this.DataConnectorReference = new EntityReference<PluvioConnector>();
            // Default look-back window, used when no value has been received or the last one is
            // older than this.
            this.MaximumAcquisitionHistory = TimeSpan.FromHours(3);
            this.provider = new FTPProvider();
            this.UseSsl = false;
        }        

        /// <summary>
        /// Deserialization skips the constructor, so the provider is created here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.provider = new FTPProvider();
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The Data connector.
        /// </summary>
        public PluvioConnector DataConnector
        {
            get
            {
                // The connector is stored only through the serialized DataConnectorReference; this
                // property reads and writes its instance.
                return this.DataConnectorReference.Instance;
            }

            set
            {
                this.DataConnectorReference.Instance = value;
            }
        }

        /// <summary>
        /// The ftp URL
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "Url")]
        public string Url { get; set; }

        /// <summary>
        /// Use System proxy.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "UseProxy")]
        public bool UseProxy { get; set; }

        /// <summary>
        /// The ftp Username
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "Username")]
        public string Username { get; set; }

        /// <summary>
        /// The ftp Password
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "Password")]
        public string Password { get; set; }

        /// <summary>
        /// The Export directory path.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "ExportFolder")]
        public string ExportFolder { get; set; }
         
        /// <summary>
        /// The Export flag.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "Export")]
        public bool Export { get; set; }

        /// <summary>
        /// The file name filter.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "FileNameFilter")]
        public string FileNameFilter { get; set; }

        /// <summary>
        /// The poste filter.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "PosteFilter")]
        public string PosteFilter { get; set; }

        /// <summary>
        /// The Maximum acquisition history.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "MaximumAcquisitionHistory")]
        public TimeSpan MaximumAcquisitionHistory { get; set; }

        /// <summary>
        /// The Use SSL.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PluvioResources), "UseSsl")]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Gives the base source access to the connector held in DataConnectorReference.
        /// </summary>
        protected override DataConnector DataConnectorCore => this.DataConnector;

        /// <summary>
        /// The Data connector reference.
        /// </summary>
        [DataMember(Name = "DataConnector")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(PluvioResources), "DataConnector")]
        private EntityReference<PluvioConnector> DataConnectorReference { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Validates the entity.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Validate(IObjectValidationContext context)
        {
            // Each check below adds an error and carries on, so all configuration problems are
            // reported together.
            base.Validate(context);

            if (this.Export && string.IsNullOrWhiteSpace(this.ExportFolder))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Explicit, "If the results must be exported the output directory must be set"));
            }

            if (string.IsNullOrWhiteSpace(this.Url))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Explicit, "The url must be set"));
            }

            // PosteFilter is required because PluvioFileReader saves only rows whose poste equals
            // it exactly.
            if (string.IsNullOrWhiteSpace(this.PosteFilter))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Explicit, "The poste must be set"));
            }

            // The last check requires a connector reference.
            context.CheckEntityReferenceIsNotNull(this, this.DataConnectorReference);
        }

        /// <summary>
        /// Processes the pluvio data element acquisition.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="task">The task.</param> 
        internal void ProcessPluvioDataElementAcquisition(IInfluxTaskExecutionContext context, TaskProgress task)
        {
            // The window starts at the last received value, clamped to no earlier than now minus
            // MaximumAcquisitionHistory; if it lies in the future it moves to ten minutes before
            // now. With now at 12:00 and three hours of history, a last value at 06:00 gives
            // 09:00, 11:00 stays 11:00, 12:30 gives 11:50, and no value gives 09:00.
            var from = DateTimeHelper.UtcNowInSeconds - this.MaximumAcquisitionHistory;
            if (this.TimeOfLastReceivedValue != null)
            {
                from = this.TimeOfLastReceivedValue.Value;
            }

            var minTimeValue = DateTimeHelper.UtcNowInSeconds - this.MaximumAcquisitionHistory;
            if (from < minTimeValue)
            {
                from = minTimeValue;
            }

            if (from > DateTimeHelper.UtcNowInSeconds)
            {
                from = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
            }

            var retrievingFilesMessage = string.Format(FTP.FTPResourceUI.RetrievingFiles, this.Url);
            // Download and processing each get a sub-task of weight 1 under the caller's progress.
            var downloadTask = task.CreateSubTask(retrievingFilesMessage, 1);
            var processingTask = task.CreateSubTask(PluvioResources.ProcessingFiles, 1);

            TraceSource.TraceInformation(retrievingFilesMessage);

            // The context carries credentials, the SSL and proxy choices, the execution context
            // and the download sub-task for progress.
            var ftpContext = new FTPContext(this.Username, this.Password, this.Url, this.UseSsl, context, downloadTask, this.UseProxy);
            // The provider is asked for files given the window start and FileNameFilter, and they
            // are downloaded into the shared Influx temp directory.
            var filesToDownload = this.provider.GetFiles(ftpContext, from, this.FileNameFilter);
            var filePaths = this.provider.DownloadFilesTo(ftpContext, filesToDownload, InfluxEnvironment.TempDirectory, false);

            // Download progress is closed once all files are local, before any parsing starts.
            downloadTask.ReportEnd();

            var handledFilePaths = new List<string>();
            var fileIndex = 0; 

            foreach (var fileName in filePaths)
            {
                var message = string.Format(PluvioResources.ProcessingFile, fileName);
                // The postfix increment reports the share done before this file: with four files
                // the steps are 0, 23.75, 47.5 and 71.25, leaving the rest for ReportEnd.
                var progress = (fileIndex++ * 95.0) / filePaths.Count;
                processingTask.ReportProgress(progress, message);
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, message);

                // An exception from the reader leaves this method, so neither the archive step nor
                // the delete step runs for any file.
                var pluvioFile = PluvioFileReader.ProcessFile(fileName, this);
                if (pluvioFile == null)
                {
                    TraceSource.TraceWarning(PluvioResources.IncompleteFile, fileName);
                    break;
                }

                if (pluvioFile.RetrievalDate > from)
                {
                    // from tracks the newest retrieval date seen, marked as UTC.
                    from = DateTime.SpecifyKind(pluvioFile.RetrievalDate, DateTimeKind.Utc);
                }

                // Only files read without error are moved or deleted below.
                handledFilePaths.Add(fileName);
            }


            // Archiving needs both the flag and a non-blank folder; otherwise the downloaded
            // copies are deleted.
            if (this.Export && !string.IsNullOrWhiteSpace(this.ExportFolder))
            {
                var archiving = string.Format(PluvioResources.Archiving);
                processingTask.ReportOperation(archiving);
                TraceSource.TraceInformation(archiving);
                foreach (var handledFilePath in handledFilePaths)
                {
                    // Paths that no longer exist are skipped.
                    if (File.Exists(handledFilePath))
                    {
                        var info = new FileInfo(handledFilePath);
                        // The export copy keeps the downloaded file's name under ExportFolder.
                        var exportFilePath = Path.Combine(this.ExportFolder, info.Name);
                        // A file already present in the export folder is not overwritten; the
                        // downloaded copy is deleted.
                        if (!File.Exists(exportFilePath))
                        {
                            File.Move(handledFilePath, exportFilePath);
                        }
                        else
                        {
                            File.Delete(handledFilePath);
                        }
                    }
                }
            }
            else
            {
                var deleting = string.Format(PluvioResources.Deleting);
                processingTask.ReportOperation(deleting);
                TraceSource.TraceInformation(deleting);
                foreach (var handledFilePath in handledFilePaths)
                {
                    if (File.Exists(handledFilePath))
                    {
                        File.Delete(handledFilePath);
                    }
                }
            }

            // The processing sub-task is closed before the parent task.
            processingTask.ReportEnd();
            task.ReportEnd();
        }

        #endregion Public Methods
    }
}
