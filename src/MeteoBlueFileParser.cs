/*
 * Reads MeteoBlue JSON files, one call per file and cell, and accumulates their values into a
 * multi-model store keyed by model, parameter, time step and cell. InitializeParse creates that
 * store, so it must be called before ProcessCell; calling it again starts a fresh store, and
 * GetParseResult hands the store back. Each file's metadata, kept per cell, lists the models and
 * run times that decide how parameter arrays are split.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Em2s;
    using FendaVia.Influx.Radcast.MeteoBlue.Resources;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Spatial;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public class MeteoBlueFileParser
    {
        // Private Fields
        private static readonly TraceSource TraceSource = Consts.Create();
        private MeteoBlueMultiModel multiModel;
        private readonly SpatialGridInflux grid;
        private readonly IEnumerable<string> parametersNames;
        private readonly IEnumerable<string> modelNames;
        /// <summary>
        /// Key of the section under "multimodel" that holds the time axis and the parameter arrays.
        /// </summary>
        private readonly string modelTimeSpan;

        public MeteoBlueFileParser(SpatialGridInflux grid, IEnumerable<string> modelNames, IEnumerable<string> parameterNames, string timespan = "data_1h")
        {
            this.grid = grid;
            this.parametersNames = parameterNames;
            this.modelNames = modelNames;
            this.modelTimeSpan = timespan;
        }

        public void InitializeParse()
        {
            this.multiModel = new MeteoBlueMultiModel(grid);
        }

        public MeteoBlueMultiModel GetParseResult()
        {
            return this.multiModel;
        }

        public void ProcessCell(string fileName, SpatialCell cell)
        {
            // The whole file is read and parsed in one step; nothing here catches a missing
            // section, so any exception reaches the caller.
            var jObj = JObject.Parse(File.ReadAllText(fileName));
            var datatimespan = jObj["multimodel"][this.modelTimeSpan];
            var metaData = jObj["metadata"];
            var metadataEx = this.ExtractMetadata(metaData);
            // Metadata is stored per cell, so a later file for the same cell replaces the earlier
            // metadata.
            this.multiModel.SetMetaData(cell, metadataEx);
            this.SetModelData(metadataEx.ModelInformations, datatimespan, cell);

            TraceSource.TraceVerbose($"File for cell column:{cell.Column}, row:{cell.Row} processed.");
        }

        private void SetModelData(List<ModelInformation> modelInformations, JToken datatimespan, SpatialCell cell)
        {
            var timesteps = datatimespan["time"].ToObject<DateTime[]>().ToList();
            var groups = datatimespan.Children();

            foreach (var group in groups)
            {
                // Every child of the section is visited, including the "time" array; only
                // properties named as requested parameters are stored.
                if (group is JProperty jProperty && this.parametersNames.Contains(jProperty.Name))
                {
                    var valuesCount = jProperty.Value.Count();
                    // The array's shape decides the layout: one as long as the time axis and
                    // different from the model count is a single series stored under an empty
                    // model name; anything else is read as one sub-array per model in metadata
                    // order. Example: with 3 models and 72 steps, a 72-long array is one series
                    // and a 3-long array is split per model.
                    if (valuesCount != modelInformations.Count && valuesCount == timesteps.Count)
                    {
                        var values = jProperty.Value.ToObject<double?[]>();
                        this.SetParameterData(cell, jProperty.Name, string.Empty, timesteps, values);
                    }
                    else
                    {
                        var index = 0;
                        foreach (var modelInformation in modelInformations)
                        {
                            // Each model's sub-array is read even when the model is not requested,
                            // so the index stays aligned with the metadata order.
                            var values = jProperty.Value[index].ToObject<double?[]>();
                            if (this.modelNames.Contains(modelInformation.ModelName))
                            {
                                this.SetParameterData(cell, jProperty.Name, modelInformation.ModelName, timesteps, values);
                            }
                            index++;
                        }
                    }
                }
            }
        }

        private void SetParameterData(SpatialCell cell, string parameterName, string modelString, List<DateTime> timeSteps, double?[] data)
        {
            var index = 0;
            foreach (var timeStep in timeSteps)
            {
                try
                {
                    // Values pair with time steps by position; a shorter array throws here, and
                    // the exception is logged before the loop moves to the next step.
                    var value = data[index++];
                    try
                    {
                        // Null entries are skipped, leaving that cell unset for that time step.
                        if (value != null)
                            this.multiModel.Set(modelString, parameterName, timeStep, (double)value, cell);
                    }
                    catch (Exception ex)
                    {
                        TraceSource.TraceException(ex);
                    }
                }
                catch (Exception ex)
                {
                    TraceSource.TraceException(ex, $"Model: {modelString} - Time Step Index: {index}");
                }
            }
        }

        private MeteoBlueMetaData ExtractMetadata(JToken metadata)
        {
            var toReturn = new MeteoBlueMetaData
            {
                Name = metadata["name"].ToString(),
                Location = new Location { Latitude = metadata["latitude"].ToObject<double>(), Longitude = metadata["longitude"].ToObject<double>() },
                Height = metadata["height"].ToObject<int>(),
                TimezoneAbbreviation = metadata["timezone_abbrevation"].ToString(),
                UtcTimeOffset = metadata["utc_timeoffset"].ToObject<double>(),
                ModelInformations = new List<ModelInformation>()
            };

            // Models and run times are paired by position, so the run time array needs at least as
            // many entries as the model list.
            var models = metadata["models"].ToObject<string[]>();
            var modelRunUtc = metadata["modelrun_utc"].ToObject<DateTime[]>();

            for (var i = 0; i < models.Length; i++)
            {
                toReturn.ModelInformations.Add(new ModelInformation { ModelName = models[i], ModelRunUtc = modelRunUtc[i] });
            }

            return toReturn;
        }
    }
}
