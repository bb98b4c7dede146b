/*
 * Holds one model's forecast values as a list of per-parameter containers, creating a container
 * the first time a parameter is written. The multi-model store creates one of these per model,
 * plus one for data without a model.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Spatial;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class specifying the MeteoBlue forecasts data for each of its models
    /// </summary>
    public class MeteoBlueModelData
    {
        // Private Fields
        private readonly List<MeteoBlueParameterData> parameterData;

        /// <summary>
        /// Shared with every parameter container created here; each container clones it to make its
        /// empty time-step grids.
        /// </summary>
        private readonly SpatialField spatialFieldPrototype;

        public MeteoBlueModelData(string modelName, SpatialField spatialFieldPrototype)
        {
            this.Model = modelName;
            this.parameterData = new List<MeteoBlueParameterData>();
            this.spatialFieldPrototype = spatialFieldPrototype;
        }

        public string Model { get; private set; }

        internal IEnumerable<string> Parameters => parameterData.Select(x => x.Parameter);

        public MeteoBlueParameterData GetParameterData(string parameter)
        {
            // Linear search that returns null when the parameter has never been set.
            return this.parameterData.Where(x => x.Parameter == parameter).FirstOrDefault();
        }

        public void Set(string parameter, DateTime timestep, double value, SpatialCell cell)
        {
            var parameterData = GetParameterData(parameter);

            // ParameterData must be created
            if (parameterData == null)
            {
                // Created on first write, so only parameters that received at least one value
                // appear.
                parameterData = new MeteoBlueParameterData(parameter, spatialFieldPrototype);
                this.parameterData.Add(parameterData);
            }

            // add data
            parameterData.SetSpatialData(timestep, value, cell);
        }
    }
}
