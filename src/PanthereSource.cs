/*
 * Configures and runs acquisition of gridded forecast files from an FTP server for a spatial time
 * series. The persisted settings hold the server address, credentials, file and grid name filters,
 * export folder, look-back history and time shift, and Validate checks the ones that must be set
 * together. ProcessPanthereDataElementAcquisition, called by PanthereTask for each source of its
 * connector, works out the date bound, then lists and downloads matching files through the FTP
 * provider. Each download goes to PanthereFileReader.ProcessZip. Files that produced data are then
 * archived or deleted, and every downloaded file still present is removed at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Radcast.FTP;
using FendaVia.Influx.Radcast.Panthere;
using FendaVia.Influx.Radcast.Panthere.Resources;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    ///     Panthere source for <see cref="SpatialField"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(PanthereResources), "PanthereSource")]
    public class PanthereSource : InfluxTimeSeriesDataConnectorSource<SpatialField>
    {
        /// <summary>
        ///     Trace source
        /// </summary>
        public static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Not a data member. It is set both by the constructor and by OnDeserializing, so new and
        /// loaded instances each get an FTP provider.
        /// </summary>
        private IFTPProvider Provider;

        /// <inheritdoc />
        public PanthereSource()
        {
            DataConnectorReference = new EntityReference<PanthereConnector>();
            // Look back at most three hours by default. A TimeOffsetSeconds of -300 stamps samples
            // five minutes before the date found in each file name.
            MaximumAcquisitionHistory = TimeSpan.FromHours(3);
            Provider = new FTPProvider();
            UseSsl = false;
            TimeOffsetSeconds = -300;
        }

        /// <summary>
        ///     Deserialization skips the constructor, so the provider is created here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Provider = new FTPProvider();
        }

        /// <summary>
        ///     Gets or sets the panthere connector
        /// </summary>
        public PanthereConnector DataConnector { get => DataConnectorReference.Instance; set => DataConnectorReference.Instance = value; }

        /// <summary>
        ///     Gets or sets the url of the panthere ftp server
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "PanthereUrl")]
        public string PanthereUrl { get; set; }

        /// <summary>
        /// Gets or sets the parameter to defines if FTP proxy must be used or not.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "UseProxy")]
        public bool UseProxy { get; set; }

        /// <summary>
        ///     Gets or sets if the connection must use SSL.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "UseSsl")]
        public bool UseSsl { get; set; }

        /// <summary>
        ///     Gets or sets the username to connect to the panthere ftp server
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "PanthereUsername")]
        public string PanthereUsername { get; set; }

        /// <summary>
        ///     Gets or sets the password to connect to the panthere ftp server
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "PantherePassword")]
        public string PantherePassword { get; set; }

        /// <summary>
        ///     Gets or sets the folder to export the files if export is checked
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "PanthereExportFolder")]
        public string PanthereExportFolder { get; set; }

        /// <summary>
        ///     Gets or sets if the files must be exported or not after treatment
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "PanthereExport")]
        public bool PanthereExport { get; set; }

        /// <summary>
        ///     Gets or sets the filename filter
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "FileNameFilter")]
        public string FileNameFilter { get; set; }

        /// <summary>
        ///     Gets or sets the filename filter for a grid file in a zip
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "GridNameFilter")]
        public string GridNameFilter { get; set; }

        /// <summary>
        ///     Gets or sets the maximum history to retrieve.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), "MaximumAcquisitionHistory")]
        [PositiveValue(includeZero: false)]
        public TimeSpan MaximumAcquisitionHistory { get; set; }

        /// <summary>
        ///     Gets or sets the time offset in seconds
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(PanthereResources), nameof(TimeOffsetSeconds))]
        public int TimeOffsetSeconds { get; set; }

        #region IInfluxDataConnectorSource Membres

        /// <inheritdoc />
        protected override DataConnector DataConnectorCore => DataConnector;

        /// <summary>
        /// Serialized under the name DataConnector. The public DataConnector property reads and
        /// writes through this reference, and Validate requires it to be set.
        /// </summary>
        [DataMember(Name = "DataConnector")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(PanthereResources), "DataConnector")]
        private EntityReference<PanthereConnector> DataConnectorReference { get; set; }

        #endregion

        /// <inheritdoc/>
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            // Export without a folder is an error here. The acquisition also rechecks the folder
            // and falls back to deletion when it is blank.
            if (PanthereExport && string.IsNullOrWhiteSpace(PanthereExportFolder))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "If the results must be exported the output directory must be set"));
            }
            if (string.IsNullOrWhiteSpace(PanthereUrl))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "The url must be set"));
            }
            // Adds a validation error when the connector reference is not set.
            context.CheckEntityReferenceIsNotNull(this, DataConnectorReference);
        }

        /// <summary>
        /// Lists, downloads and imports the files for this source. Per-file failures are logged and
        /// skipped, while listing or download failures propagate to PanthereTask.
        /// </summary>
        internal void ProcessPanthereDataElementAcquisition(IInfluxTaskExecutionContext context, TaskProgress progress)
        {
            // Example with now at 12:00 and three hours of history, so the floor is 09:00. No last
            // value gives 09:00; a last value at 10:30 gives 10:30; 08:00 is raised to 09:00; a
            // future 12:20 becomes 11:50.
            DateTime untilDate = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            if (TimeOfLastReceivedValue != null)
            {
                untilDate = TimeOfLastReceivedValue.Value;
            }
            DateTime minimumDate = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            if (untilDate < minimumDate)
            {
                untilDate = minimumDate;
            }
            // After the floor is applied, only a last received time in the future can exceed now,
            // and it is replaced by ten minutes before now.
            if (untilDate > DateTimeHelper.UtcNowInSeconds)
            {
                untilDate = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
            }

            // getting the files
            string operation = string.Format(FTPResourceUI.RetrievingFiles, PanthereUrl);
            // Separate sub-progresses track listing and downloading on one side and file
            // processing on the other.
            TaskProgress progressFiles = progress.CreateSubTask(operation);
            TaskProgress progressTreatmentFile = progress.CreateSubTask(PanthereResources.ProcessingFiles);
            TraceSource.TraceInformation(operation);
            FTPContext ftpContext = new FTPContext(PanthereUsername, PantherePassword, PanthereUrl, UseSsl, context, progressFiles, UseProxy);
            // The computed date bound and the file name filter are passed to the provider to
            // select files.
            List<FtpFile> files = Provider.GetFiles(ftpContext, untilDate, FileNameFilter);

            // downloading the files
            List<string> zips = Provider.DownloadFilesTo(ftpContext, files, InfluxEnvironment.TempDirectory, false);
            progressFiles.ReportEnd();

            // Processing the files
            List<string> processedFiles = new List<string>();
            // Counts the files handled, for the reported percentage.
            int index = 0;
            // The finally block deletes every downloaded path still on disk, whether it was
            // processed, skipped, failed or already moved.
            try
            {
                // One dispatcher serves all files of this run and is disposed after the last one.
                using (var computeDispatcher = context.ComputeDispatcherFactory.Create("Panthere"))
                {
                    foreach (string downloadedFileName in zips)
                    {
                        try
                        {
                            string treatmentOperation = string.Format(PanthereResources.ProcessingFile, downloadedFileName);
                            // The percentage is taken before processing each file and spans 0 to
                            // 95. For example, with 4 files it reports 0, 23.75, 47.5 and 71.25.
                            double percentage = index++ * 95.0 / zips.Count;
                            progressTreatmentFile.ReportProgress(percentage, treatmentOperation);
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, treatmentOperation);
                            PanthereZip panthereZip = PanthereFileReader.ProcessZip(downloadedFileName, this, computeDispatcher);
                            // No readable date: the file is only warned about and left out of
                            // processedFiles, so it is neither exported nor deleted here, only by
                            // the finally block.
                            if (panthereZip == null)
                            {
                                TraceSource.TraceWarning(PanthereResources.IncompleteFile, downloadedFileName);
                                continue;
                            }
                            processedFiles.Add(downloadedFileName);
                        }
                        catch (Exception ex)
                        {
                            progressTreatmentFile.ReportOperation(StringHelper.FormatInvariantCulture(PanthereResources.ErrorProcessingFile, downloadedFileName, ex.Message));
                            TraceSource.TraceError(StringHelper.FormatInvariantCulture(PanthereResources.ErrorProcessingFile, downloadedFileName, ex.Message));
                            TraceSource.TraceException(ex);
                        }
                    }
                }

                // archiving or deleting
                if (PanthereExport && !string.IsNullOrWhiteSpace(PanthereExportFolder))
                {
                    string archiveOperation = string.Format(PanthereResources.Archiving);
                    progressTreatmentFile.ReportOperation(archiveOperation);
                    TraceSource.TraceInformation(archiveOperation);
                    foreach (string processedFile in processedFiles)
                    {
                        if (File.Exists(processedFile))
                        {
                            FileInfo info = new FileInfo(processedFile);
                            string exportFile = Path.Combine(PanthereExportFolder, info.Name);
                            if (!File.Exists(exportFile))
                            {
                                File.Move(processedFile, exportFile);
                            }
                            else
                            {
                                File.Delete(processedFile);
                            }
                        }
                    }
                }
                else
                {
                    string deleteOperation = string.Format(PanthereResources.Deleting);
                    progressTreatmentFile.ReportOperation(deleteOperation);
                    TraceSource.TraceInformation(deleteOperation);
                    foreach (string processedFile in processedFiles)
                    {
                        if (File.Exists(processedFile))
                        {
                            File.Delete(processedFile);
                        }
                    }
                }
                // These ends are reported only when processing and archiving finish without an
                // exception.
                progressTreatmentFile.ReportEnd();
                progress.ReportEnd();
            }
            finally
            {
                foreach (string downloadedFileName in zips)
                {
                    if (File.Exists(downloadedFileName))
                    {
                        File.Delete(downloadedFileName);
                    }
                }
            }
        }
    }
}
