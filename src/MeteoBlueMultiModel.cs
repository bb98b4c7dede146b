namespace FendaVia.Influx.Radcast
{
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Spatial;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class specifying the MeteoBlue forecasts data for all of their models
    /// </summary>
    public class MeteoBlueMultiModel
    {
        // Private Fields
        private readonly List<MeteoBlueModelData> modelData;

        private readonly Dictionary<SpatialCell, MeteoBlueMetaData> metaData;
        private readonly MeteoBlueModelData statisticalData;

        private readonly SpatialField spatialFieldPrototype;

        public MeteoBlueMultiModel(SpatialGridInflux grid)
        {
            this.modelData = new List<MeteoBlueModelData>();
            this.metaData = new Dictionary<SpatialCell, MeteoBlueMetaData>();
            // Every field shares the grid's size, so a cell's column and row index straight into
            // it.
            this.spatialFieldPrototype = new SpatialField(grid.Columns, grid.Rows);
            // Data without a model, from flat arrays in the files, goes here.
            this.statisticalData = new MeteoBlueModelData(String.Empty, spatialFieldPrototype); // String.Empty for statistical data (from file data)
        }

        /// <summary>
        /// Provides list of models names
        /// </summary>
        internal IEnumerable<string> Models => this.modelData.Select(x => x.Model);

        /// <summary>
        /// Provides entire model data for the specified model name
        /// </summary>
        /// <param name="model">Desired model name</param>
        public MeteoBlueModelData GetModelData(string model)
        {
            // A null or empty name returns the statistical data, never null; other names return
            // null until written.
            if (String.IsNullOrEmpty(model))
                return this.statisticalData;
            return this.modelData.Where(x => x.Model == model).FirstOrDefault();
        }

        /// <summary>
        /// Updates or inserts the grid data for the desired parameter, time step in specified cell 
        /// </summary>
        /// <param name="model">Desired model of the grid. If null, update an insert a data in statistical grid. Statistical grid contains data whithout contextual model</param>
        /// <param name="parameter">Desired parameter name of the updated grid. If not present, the grid is created</param>
        /// <param name="timestep">Desired time step of the parameter data. If not present, the time step grid is created</param>
        /// <param name="value">New value to set</param>
        /// <param name="cell">The specific cell to set</param>
        public void Set(string model, string parameter, DateTime timestep, double value, SpatialCell cell)
        {
            // A missing model sends the value to the statistical data, so an empty model string
            // never creates a model entry.
            if (String.IsNullOrEmpty(model))
            {
                statisticalData.Set(parameter, timestep, value, cell);
                return;
            }

            var modelData = GetModelData(model);

            // ModelData must be created
            if (modelData == null)
            {
                // Model entries are created on the first value written for them.
                modelData = new MeteoBlueModelData(model, spatialFieldPrototype);
                this.modelData.Add(modelData);
            }

            // add data
            modelData.Set(parameter, timestep, value, cell);
        }

        internal Dictionary<SpatialCell, MeteoBlueMetaData> GetAllMetaData()
        {
            // The live dictionary is returned, so callers see later metadata updates.
            return this.metaData;
        }

        internal void SetMetaData(SpatialCell cell, MeteoBlueMetaData metadata)
        {
            this.metaData[cell] = metadata;
        }
    }
}
