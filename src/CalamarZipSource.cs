/*
 * Acquires gridded observations packed in zip archives. Each run picks the archives in a directory
 * that were written since the last acquisition and extracts them. It then reads every extracted
 * grid whose name starts with GridName and turns each into a raw sample dated from its file name.
 * CalamarConnector calls ProcessCalamarDataElementAcquisition for each source bound to it. Samples
 * are saved, and an observed compute is queued over their time span, only when at least one grid
 * was read. Validate additionally requires the connector reference to be set.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast.Calamar;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Source Calamar
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.CalamarZipSource))]
    public class CalamarZipSource : InfluxTimeSeriesDataConnectorSource<SpatialField>, ICalamarSource
    {
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Source
        /// </summary>
        public CalamarConnector DataConnector
        {
            get => this.DataConnectorReference.Instance;
            set => this.DataConnectorReference.Instance = value;
        }

        /// <inheritdoc />
        protected override DataConnector DataConnectorCore => this.DataConnector;

        /// <summary>
        /// Référence du connecteur
        /// </summary>
        [DataMember(Name = "DataConnector")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.DataConnector))]
        private EntityReference<CalamarConnector> DataConnectorReference { get; set; }

        /// <summary>
        /// Répertoire Calamar
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.CalamarDirectory))]
        public String CalamarDirectory { get; set; }

        /// <summary>
        /// Filtre de nom de fichier Calamar
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.FileNameFilter))]
        public String FileNameFilter { get; set; }

        /// <summary>
        /// Nom de la grille à exporter
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.GridName))]
        public String GridName { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public CalamarZipSource()
        {
            // DataConnector reads and writes through this reference object, so it is created up
            // front rather than left null.
            this.DataConnectorReference = new EntityReference<CalamarConnector>();

            // By default only .zip archives are listed, and only extracted files whose names start
            // with this grid name are read.
            this.FileNameFilter = "*.zip";
            this.GridName = "MERIGNAC-CUB-GR_Z0";
        }

        /// <summary>
        /// Effectue l'acquisition des données
        /// </summary>
        public void ProcessCalamarDataElementAcquisition(IInfluxTaskExecutionContext context)
        {
            // Configuration is checked before any file is touched: a blank directory, or one that
            // does not exist, throws and ends the acquisition for this source.
            if (string.IsNullOrWhiteSpace(this.CalamarDirectory))
            {
                throw new ArgumentNullException(CalamarResources.InvalidDirectoryName);
            }

            if (!Directory.Exists(this.CalamarDirectory))
            {
                throw new DirectoryNotFoundException(CalamarResources.InvalidDirectory.FormatCurrentCulture(this.CalamarDirectory));
            }

            // The window starts three hours before now when nothing has been received yet, and
            // otherwise at the time of the last received value.
            var lastAcquisition = DateTimeHelper.UtcNowInSeconds.AddHours(-3);

            if (this.TimeOfLastReceivedValue.HasValue)
            {
                lastAcquisition = this.TimeOfLastReceivedValue.Value;
            }

            // The window reaches back at most one day; for example, a last value 30 hours old is
            // raised to 24 hours before now, so older archives are ignored.
            if (lastAcquisition < DateTimeHelper.UtcNowInSeconds.AddDays(-1))
            {
                // Pas besoin de relire plus d'une journée
                lastAcquisition = DateTimeHelper.UtcNowInSeconds.AddDays(-1);
            }

            // A start later than now would skip every archive, so it is pulled back to ten minutes
            // before now.
            if (lastAcquisition > DateTimeHelper.UtcNowInSeconds)
            {
                // S'il est dans le futur on le met à 10 min
                lastAcquisition = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
            }

            // Samples from all archives are collected here and saved in one batch after the loop.
            // The archives taken are those written after the window start and larger than 8000
            // bytes, ordered by last write time and then by full path, and the list is fixed
            // before the loop starts.
            var processedCalarmarForecast = new List<DataSample<SpatialField>>();

            // Calamar peux arriver en désordre
            foreach (var fileInfo in Directory.GetFiles(this.CalamarDirectory, this.FileNameFilter)
                         .Select(t => new FileInfo(t))
                         .Where(t => t.LastWriteTimeUtc > lastAcquisition && t.Length > 8000)
                         .OrderBy(t => t.LastWriteTimeUtc)
                         .ThenBy(t => t.FullName).ToArray())
            {
                TraceSource.TraceVerbose("Processing {0}", fileInfo.FullName);
                // Extracts the archive into its own directory and returns the extracted file
                // names, each of which is then checked against GridName.
                var forecastFileNames = ZipHelper.UnZipFile(fileInfo.Name, fileInfo.DirectoryName);

                foreach (var forecastFileName in forecastFileNames)
                {
                    // Files for other grids in the same archive are skipped.
                    if (!forecastFileName.StartsWith(this.GridName))
                    {
                        continue;
                    }

                    TraceSource.TraceVerbose("Processing grid {0}", forecastFileName);
                    // MERIGNAC-CUB-GR_Z0_2021080318.txt

                    var tmpFileBaseName = Path.GetFileNameWithoutExtension(forecastFileName);
                    // The last 12 characters of the base name are read as a UTC year of four
                    // digits, then month, day, hour and minute of two digits each. A shorter name,
                    // non-digit characters or an impossible date throws and stops the run.
                    tmpFileBaseName = tmpFileBaseName.Substring(tmpFileBaseName.Length - 12, 12);
                    var forecastDate = new DateTime(
                        int.Parse(tmpFileBaseName.Substring(0, 4)),
                        int.Parse(tmpFileBaseName.Substring(4, 2)),
                        int.Parse(tmpFileBaseName.Substring(6, 2)),
                        int.Parse(tmpFileBaseName.Substring(8, 2)),
                        int.Parse(tmpFileBaseName.Substring(10, 2)),
                        0,
                        DateTimeKind.Utc);

                    using var fileStream = File.OpenRead(forecastFileName);

                    if (fileInfo.LastWriteTimeUtc > lastAcquisition)
                    {
                        lastAcquisition = fileInfo.LastWriteTimeUtc;
                    }

                    fileStream.Seek(0, SeekOrigin.Begin);
                    using var reader = new StreamReader(fileStream);
                    // The whole grid file becomes one spatial field, stored as a raw sample at the
                    // date taken from the file name.
                    var spatialField = CalamarGridReader.Read(reader);
                    processedCalarmarForecast.Add(InfluxDataSampleHelper.CreateRaw(forecastDate, spatialField));
                }
            }

            // When no grid was read, no dispatcher is created and nothing is saved.
            if (processedCalarmarForecast.Count > 0)
            {
                using var dispatcher = context.ComputeDispatcherFactory.Create("Calamar");

                // All samples are saved in one call, with the maximum time value as the second
                // argument.
                this.TimeSeries.Source.SaveDataSamples(processedCalarmarForecast, DateTimeHelper.UtcMaxValueInSeconds);

                // The observed compute spans the earliest to the latest sample time; for grids at
                // 10:00, 10:05 and 10:15 it covers 10:00 to 10:15.
                dispatcher.AppendObservedCompute(
                    processedCalarmarForecast.Min(d => d.Time),
                    processedCalarmarForecast.Max(d => d.Time),
                    this.TimeSeries);
            }
        }

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // Reports a missing connector reference, in addition to the base checks.
            context.CheckEntityReferenceIsNotNull(this, this.DataConnectorReference);
        }
    }
}
