using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast.Calamar;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using static FendaVia.Influx.Radcast.Calamar.CalamarFlatFileForecastReader;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Source Nowcast
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.CalamarSource))]
    public class CalamarSource : InfluxTimeSeriesDataConnectorSource<SpatialField>, ICalamarSource
    {
        /// <summary>
        /// Shared per-namespace trace source.
        /// </summary>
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
        /// Répertoire Nowcast
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.CalamarDirectory))]
        public String CalamarDirectory { get; set; }

        /// <summary>
        /// Filtre de nom de fichier Nowcast
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.FileNameFilter))]
        public String FileNameFilter { get; set; }

        /// <summary>
        /// Age maximal de l'acquisition
        /// </summary>
        [DataMember]
        [PositiveValue(false)]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.MaximumAcquisitionHistory))]
        public TimeSpan MaximumAcquisitionHistory { get; set; }

        /// <summary>
        /// Décalage temporal T0 à appliquer par rapport au Nowcast
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(CalamarResources), nameof(CalamarResources.TimeOffsetSeconds))]
        public int TimeOffsetSeconds { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public CalamarSource()
        {
            this.DataConnectorReference = new EntityReference<CalamarConnector>();

            // Default filter picks the plain-text grids; zipped grids are handled by the zip
            // source.
            this.FileNameFilter = "*.txt";

            // By default at most three hours of past files are read when nothing has been received
            // yet or the connector was stopped.
            this.MaximumAcquisitionHistory = TimeSpan.FromHours(3);
            // Default shift of minus five minutes moves T0 back; for example a 12:00 grid is
            // stored as 11:55.
            this.TimeOffsetSeconds = -5 * 60;
        }

        /// <summary>
        /// Effectue l'acquisition des données Calamar
        /// </summary>
        public void ProcessCalamarDataElementAcquisition(IInfluxTaskExecutionContext context)
        {
            if (string.IsNullOrWhiteSpace(this.CalamarDirectory))
            {
                throw new ArgumentNullException(CalamarResources.InvalidDirectoryName);
            }

            if (!Directory.Exists(this.CalamarDirectory))
            {
                throw new DirectoryNotFoundException(CalamarResources.InvalidDirectory.FormatCurrentCulture(this.CalamarDirectory));
            }

            // Starting point when nothing has been received yet: now minus the maximum history,
            // e.g. 09:00 with a 12:00 now and three hours.
            var lastForecastReference = DateTimeHelper.UtcNowInSeconds - this.MaximumAcquisitionHistory;

            if (this.TimeOfLastReceivedValue.HasValue)
            {
                // Ici, "TimeOfLastReceivedValue" est la date de fin du dernier Nowcast transféré
                // La date du prochain Calamar peut donc être inférieure.
                // C'est pour permettre de detecter et insérer eventuellement une première partie de Calamar tronqué.

                // Permet de reupdate le dernier forecast si le le téléchargement d'un fichier se passe mal
                lastForecastReference = this.TimeOfLastReceivedValue.Value;
            }

            var maximumAcquisitionHistoryDate = DateTimeHelper.UtcNowInSeconds - this.MaximumAcquisitionHistory;
            // Clamp so a long outage never replays more than MaximumAcquisitionHistory of files.
            if (lastForecastReference < maximumAcquisitionHistoryDate)
            {
                // Pas besoin de relire toute l'histoire si le connecteur est arreté depuis plus de MaximumAcquisitionHistory
                lastForecastReference = maximumAcquisitionHistoryDate;
            }

            // A reference in the future would skip every file; it is pulled back to ten minutes
            // before now.
            if (lastForecastReference > DateTimeHelper.UtcNowInSeconds)
            {
                // S'il est dans le futur on le met à 10 min
                lastForecastReference = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
            }

            using var dispatcher = context.ComputeDispatcherFactory.Create("Calamar");

            // Names sort by their trailing yyyyMMddHHmm stamp, so files are handled oldest first
            // when the prefix is the same.
            foreach (var fileName in Directory.GetFiles(this.CalamarDirectory, this.FileNameFilter).OrderBy(s => s))
            {
                // FichierVENER_2021080316.txt
                var tmpFileBaseName = Path.GetFileNameWithoutExtension(fileName);
                // The last twelve characters of the base name must be yyyyMMddHHmm; a shorter name
                // throws and aborts the whole run.
                var forecastDateString = tmpFileBaseName.Substring(tmpFileBaseName.Length - 12, 12);
                var forecastDate = new DateTime(
                    int.Parse(forecastDateString.Substring(0, 4)),
                    int.Parse(forecastDateString.Substring(4, 2)),
                    int.Parse(forecastDateString.Substring(6, 2)),
                    int.Parse(forecastDateString.Substring(8, 2)),
                    int.Parse(forecastDateString.Substring(10, 2)),
                    0,
                    DateTimeKind.Utc);

                // Files at or before the reference are skipped; equality counts as already done.
                if (forecastDate <= lastForecastReference)
                {
                    continue;
                }

                // Calamar peux arriver en désordre
                if (!this.ProcessCalamarForecastGrid(fileName, dispatcher))
                {
                    // Detection d'un fichier incomplet!
                    TraceSource.TraceWarning("Fichier {0} imcomplet, suppression", Path.GetFileName(fileName));
                    // An incomplete file is deleted and the loop stops, so later files wait for
                    // the next cycle and keep their order.
                    File.Delete(fileName);

                    // Pas la peine d'aller plus loin, on continuera au prochain cycle.
                    break;
                }
            }
        }

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // A source without a connector would never be picked up by ExecuteTask.
            context.CheckEntityReferenceIsNotNull(this, this.DataConnectorReference);
        }

        /// <summary>
        /// Insère les valeurs d'une grille de données
        /// </summary>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="dispatcher">Dispatcher de calculs.</param>
        private Boolean ProcessCalamarForecastGrid(string fileName, IComputeDispatcher dispatcher)
        {
            try
            {
                // FichierVENER_2021080316.txt

                TraceSource.TraceInformation(CalamarResources.ProcessingFileName, fileName);
                // The date used below comes from the grid content, not from the file name.
                var calamarGrid = CalamarFlatFileForecastReader.ReadGrid(fileName);

                var forecastDate = calamarGrid.ForecastDate.AddSeconds(this.TimeOffsetSeconds);
                var dataSamples = new List<DataSample<SpatialField>>();

                // A grid with no zero-offset step is treated as incomplete and reported with
                // false.
                if (calamarGrid.TimeSteps.Count(e => e.Offset == TimeSpan.Zero) == 0)
                {
                    return false;
                }

                foreach (var calarmarForecastItem in calamarGrid.TimeSteps)
                {
                    var spatialField = new SpatialField(calarmarForecastItem.GridWidth, calarmarForecastItem.GridHeight);
                    for (var x = 0; x < calarmarForecastItem.GridWidth; x++)
                    {
                        for (var y = 0; y < calarmarForecastItem.GridHeight; y++)
                        {
                            // Raw value is scaled then offset; e.g. 12 with scale 0.1 and offset 0
                            // gives 1.2.
                            spatialField[x, y] = (calarmarForecastItem.GridValues[x, y] * this.DataScale) + this.DataOffset;
                        }
                    }

                    // Each step is stamped at the shifted T0 plus its offset, rounded to whole
                    // seconds.
                    dataSamples.Add(InfluxDataSampleHelper.CreateRaw(forecastDate.Add(calarmarForecastItem.Offset).RoundToSeconds(), spatialField));
                }

                // Samples are saved under the shifted T0 as the forecast reference.
                this.TimeSeries.Source.SaveDataSamples(dataSamples, forecastDate);

                dispatcher.AppendObservedAndForecastCompute(dataSamples, forecastDate, this.TimeSeries);

                return true;
            }
            catch
            {
                // The file name is logged before rethrowing so the failing file can be found.
                TraceSource.TraceError(CalamarResources.FailedToProcessFile, fileName);
                throw;
            }
        }
    }
}
