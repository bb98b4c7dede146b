/*
 * Holds one ETP acquisition setup: the FTP location and credentials, a file name filter, the point
 * to import, the look-back window, and whether files are archived. The owning EtpConnector calls
 * ProcessEtpDataElementAcquisition. That method works out the earliest time to request, then lists
 * and downloads matching files to the Influx temp directory through the FTP provider. It passes
 * each file to EtpFileReader.ProcessFile, which saves samples back through this source, and
 * finally moves the files to ExportFolder or deletes them. Validate requires a connector, a Url, a
 * LocationFilter and, when Export is on, an export folder.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast.FTP;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Em2sLocation = FendaVia.Em2s.Location;

namespace FendaVia.Influx.Radcast.MeteoFrance.ETP
{
    /// <summary>
    /// Source for Météo France ETP Raw Data.
    /// </summary>
    [DataContract( Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0" )]
    [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "EtpSource" )]
    public class EtpSource : Influx.TimeSeries.InfluxTimeSeriesDataConnectorSource<double>
    {
        /// <summary>
        /// The FTP provider is created per source in the constructor, or on deserialization, and is
        /// never replaced afterwards.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Used only inside ProcessEtpDataElementAcquisition, first to list the remote files from
        /// the computed start time and then to download them.
        /// </summary>
        private IFTPProvider provider;

        /// <summary>
        /// Initializes a new instance of the <see cref="EtpSource"/> class.
        /// </summary>
        public EtpSource() 
        {
            // Starts with an empty reference so the DataConnector property can read and write
            // Instance without a null check.
            DataConnectorReference = new EntityReference<EtpConnector>();
            // Default look-back of three hours. It sets the start for a first run and caps how far
            // back a stale source may reach.
            MaximumAcquisitionHistory = TimeSpan.FromHours( 3 );
            this.provider = new FTPProvider();
            UseSsl = false;
        }

        /// <summary>
        /// Deserialization skips the constructor, so the provider is created here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing( StreamingContext context )
        {
            this.provider = new FTPProvider();
        }

        /// <summary>
        /// Gets or sets the <see cref="DataConnector"/>
        /// </summary>
        public EtpConnector DataConnector
        {
            get => DataConnectorReference.Instance;
            set => DataConnectorReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the Url of the ftp server
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "Url" )]
        public string Url { get; set; }

        /// <summary>
        /// UseProxy, Username, Password and UseSsl are passed unchanged to FTPContext on each
        /// acquisition; Validate checks none of them.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "UseProxy" )]
        public bool UseProxy { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "Username" )]
        public string Username { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "Password" )]
        public string Password { get; set; }

        /// <summary>
        /// Read only when Export is true; Validate reports an error if Export is on and this is
        /// blank.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "ExportFolder" )]
        public string ExportFolder { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "Export" )]
        public bool Export { get; set; }

        /// <summary>Gets or sets the file name filter.</summary>
        /// <value>The file name filter.</value>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "FileNameFilter" )]
        public string FileNameFilter { get; set; }

        /// <summary>
        /// Each file row must match this latitude and longitude exactly to be imported. A null
        /// value fails validation.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "LocationFilter" )]
        public Em2sLocation LocationFilter { get; set; }

        /// <summary>
        /// Acquisition never requests files older than the current time minus this span, whatever
        /// the last received value.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "MaximumAcquisitionHistory" )]
        public TimeSpan MaximumAcquisitionHistory { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "UseSsl" )]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Persisted under the name DataConnector, so the stored key matches the public property
        /// even though the reference object is what gets stored.
        /// </summary>
        [DataMember( Name = "DataConnector" )]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources ), "DataConnector" )]
        EntityReference<EtpConnector> DataConnectorReference { get; set; }

        protected override DataConnector DataConnectorCore => this.DataConnector;

        /// <summary>
        /// Validates the element.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Validate( IObjectValidationContext context )
        {
            // Each failed check adds its own error, so a caller sees every problem at once rather
            // than only the first.
            base.Validate( context );
            context.CheckEntityReferenceIsNotNull( this, this.DataConnectorReference );
            if( this.Export && string.IsNullOrWhiteSpace( this.ExportFolder ) )
            {
                context.AddError( new ObjectValidationError( ObjectValidationErrorType.Error, "If the results must be exported the output directory must be set" ) );
            }

            if( string.IsNullOrWhiteSpace( this.Url ) )
            {
                context.AddError( new ObjectValidationError( ObjectValidationErrorType.Error, "The url must be set" ) );
            }

            if( this.LocationFilter == null )
            {
                context.AddError( new ObjectValidationError( ObjectValidationErrorType.Error, "The location must be set" ) );
            }
        }

        /// <summary>
        /// Reports progress on task (20 after listing, then 50 toward 90 while processing) and on
        /// two subtasks created here, and ends task before returning.
        /// </summary>
        internal void ProcessEtpDataElementAcquisition( IInfluxTaskExecutionContext context, TaskProgress task )
        {
            // By default will start reading data from the last reading time. Otherwise if defined on the max history.
            var retrieveDate = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            if( this.TimeOfLastReceivedValue is not null )
            {
                retrieveDate = TimeOfLastReceivedValue.Value;
            }

            // Make sure that we are not getting older data than MaximumAcquisitionHistory allows.
            var minDateRetrieve = DateTimeHelper.UtcNowInSeconds - MaximumAcquisitionHistory;
            // Example: at 12:00 with the default three hours, a last value at 06:00 is raised to
            // 09:00.
            if( retrieveDate < minDateRetrieve )
            {
                retrieveDate = minDateRetrieve;
            }

            // This is a defensive way in case the source has a last download time after the current less 10 minutes gap.
            if( retrieveDate > DateTimeHelper.UtcNowInSeconds )
            {
                // Example: a last value stamped 12:30 while the current time is 12:00 becomes
                // 11:50.
                retrieveDate = DateTimeHelper.UtcNowInSeconds.AddMinutes( -10 );
            }

            // -- 1. Download the file from the ftp
            var subDownLoadTaskName = string.Format( FendaVia.Influx.Radcast.FTP.FTPResourceUI.RetrievingFiles, this.Url );
            var downloadTask = task.CreateSubTask( subDownLoadTaskName, 1 );
            var subLocalProcessingTaskName = FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.ProcessingFiles;
            var subProcessingTask = task.CreateSubTask( subLocalProcessingTaskName, 1 );
            TraceSource.TraceInformation( subDownLoadTaskName );
            var ctx = new FTPContext( this.Username, this.Password, this.Url, this.UseSsl, context, downloadTask, this.UseProxy );
            // The start time and FileNameFilter go to the provider, which decides which remote
            // files come back.
            var filesToDownload = this.provider.GetFiles( ctx, retrieveDate, this.FileNameFilter );
            task.ReportProgress( 20, string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.QueryingFiles, filesToDownload.Count ) );
            TraceSource.TraceInformation( string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.QueryingFiles, filesToDownload.Count ) );
            // Files land in the shared Influx temp directory. The returned local paths drive both
            // processing and the clean-up below.
            var localFilesNameCollection = this.provider.DownloadFilesTo( ctx, filesToDownload, InfluxEnvironment.TempDirectory, false );
            downloadTask.ReportEnd();

            var localFiles = new List<string>();

            // -- 2. Process local file
            var index = 0;
            foreach( var localFileName in localFilesNameCollection )
            {
                var subLocalTaskName = string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.ProcessingFile, localFileName );

                // The percentage is taken before each file is processed, so with four files the
                // subtask shows 0, 23.75, 47.5 and 71.25.
                var progress = ( index * 95d ) / localFilesNameCollection.Count;
                subProcessingTask.ReportProgress( progress, subLocalTaskName );
                TraceSource.TraceEvent( TraceEventType.Verbose, 0, subLocalTaskName );

                // An exception from a bad file propagates out of this method before the archive or
                // delete step below runs.
                var res = EtpFileReader.ProcessFile( localFileName, this );
                if( res == null )
                {
                    TraceSource.TraceWarning( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.IncompleteFile, localFileName );
                    break;
                }
                else
                {
                    // Keeps the latest file timestamp seen so far, marked as UTC.
                    if( res.RetrievalDate > retrieveDate )
                    {
                        retrieveDate = DateTime.SpecifyKind( res.RetrievalDate, DateTimeKind.Utc );
                    }
                }

                // Only files that reach this point are archived or deleted afterwards.
                localFiles.Add( localFileName );

                // Overall progress runs from 50 toward 90. With four files, the file at index 1
                // reports 50 + 40/4 = 60.
                task.ReportProgress( 50 + ( index * 40d ) / localFilesNameCollection.Count, string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.FileProcessed, localFileName ) );
                index++;
            }

            // Repeats Validate's folder rule, so a source with Export on but no folder falls
            // through to deletion.
            if( this.Export && !string.IsNullOrWhiteSpace( ExportFolder ) )
            {
                var subArchivingTaskName = string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.Archiving );
                subProcessingTask.ReportOperation( subArchivingTaskName );
                TraceSource.TraceInformation( subArchivingTaskName );

                foreach( var localFile in localFiles )
                {
                    // A local file that no longer exists is skipped.
                    if( File.Exists( localFile ) )
                    {
                        var localFileInfo = new FileInfo( localFile );
                        var desFileName = Path.Combine( ExportFolder, localFileInfo.Name );
                        // A file already present in the export folder is not overwritten; the
                        // downloaded copy is deleted.
                        if( !File.Exists( desFileName ) )
                        {
                            File.Move( localFile, desFileName );
                        }
                        else
                        {
                            File.Delete( localFile );
                        }
                    }
                }
            }
            else
            {
                // Without export, every processed download is removed from the temp directory.
                var subDeletingTaskName = string.Format( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.DeletingFiles );
                subProcessingTask.ReportOperation( subDeletingTaskName );
                TraceSource.TraceInformation( subDeletingTaskName );

                foreach( var localFile in localFiles )
                {
                    if( File.Exists( localFile ) )
                    {
                        File.Delete( localFile );
                    }
                }
            }

            // Closes the processing subtask and then the caller's task. If an exception is thrown
            // earlier these calls are not reached, and EtpConnector.Execute ends the progress
            // instead.
            subProcessingTask.ReportEnd();
            task.ReportEnd();
        }
    }
}
