/*
 * Stores one parameter's values as one spatial grid per time step. The first write to a step
 * creates an empty grid with the prototype's dimensions, and later writes fill it cell by cell.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Spatial;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class specifying the MeteoBlue forecasts data for each of its parameters
    /// </summary>
    public class MeteoBlueParameterData
    {
        // Private Fields
        private readonly Dictionary<DateTime, SpatialField> data;

        private readonly SpatialField spatialFieldPrototype;

        public MeteoBlueParameterData(string parameterName, SpatialField spatialFieldPrototype)
        {
            this.Parameter = parameterName;
            this.data = new Dictionary<DateTime, SpatialField>();
            this.spatialFieldPrototype = spatialFieldPrototype;
        }

        public string Parameter { get; private set; }

        public IEnumerable<DateTime> TimeSteps => data.Keys;

        /// <summary>
        /// Returns null instead of throwing when no value was ever written for that time.
        /// </summary>
        public SpatialField GetSpatialData(DateTime time)
        {
            if (this.data.ContainsKey(time))
                return this.data[time];
            return null;
        }

        /// <summary>
        /// Writes at the cell's column and row; a second value for the same cell and time step
        /// overwrites the first.
        /// </summary>
        public void SetSpatialData(DateTime timestep, double value, SpatialCell cell)
        {
            // Check data time step prior to insert
            if (!this.data.ContainsKey(timestep))
            {
                // create data grid
                data[timestep] = spatialFieldPrototype.CloneEmpty();
            }

            // add data
            this.data[timestep][cell.Column, cell.Row] = value;
        }
    }

    internal static class SpatialFieldExtension
    {
        /// <summary>
        /// Builds a new field with the same X, Y and Z lengths; no values are copied from the
        /// original.
        /// </summary>
        internal static SpatialField CloneEmpty(this SpatialField originalSpatialField)
        {
            return new SpatialField(originalSpatialField.XLength, originalSpatialField.YLength, originalSpatialField.ZLength);
        }
    }
}
