using FendaVia.Influx.Spatial;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using Em2s = FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Represents a Meteoblue connection
    /// </summary>
    [KnownType(typeof(MeteoBlueEntity))]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueEntity")]
    public class MeteoBlueEntity : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the MeteoBlueEntity class
        /// </summary>
        public MeteoBlueEntity()
        {
            // Models starts as an empty list, so a new entity whose models are never set creates
            // no time series on save rather than failing on a null list.
            Models = new List<string>();
            MeteoBlueParametersReference = new Em2s.EntityReference<MeteoBlueParameterGroup>();
            GridReference = new Em2s.EntityReference<SpatialGridInflux>();
            ConnectorReference = new Em2s.EntityReference<MeteoBlueConnector>();
        }

        /// <summary>
        /// The connector configuration
        /// </summary>
        public MeteoBlueConnector Connector
        {
            // The connector is held through an entity reference, so only the reference is
            // serialized and this property reads or replaces its resolved instance.
            get => ConnectorReference.Instance;
            set => ConnectorReference.Instance = value;
        }

        /// <summary>
        /// The grid where downloaded values will be gridded
        /// </summary>
        public SpatialGridInflux Grid
        {
            get => GridReference.Instance;
            set => GridReference.Instance = value;
        }

        /// <summary>
        /// The parameter group holding the parameters to download
        /// </summary>
        public MeteoBlueParameterGroup ParameterGroup
        {
            get => MeteoBlueParametersReference.Instance;
            set => MeteoBlueParametersReference.Instance = value;
        }

        /// <summary>
        /// The models that will be downloaded and added to the database.
        /// For each downloaded model, a SpatialTimeSeries is added for
        /// each configured parameter. The time series are made unique by
        /// adding a model to which the parameter belongs.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Models")]
        public List<string> Models
        {
            get; set;
        }

        /// <summary>
        /// Meteoblue supports different weather models. Each weather model holds a list of parameters.
        /// With this property the and optionally the frequency of parameters is determined which should be downloaded.
        /// </summary>
        [DataMember(Name = "MeteoBlueParameters")]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueParameters")]
        private Em2s.EntityReference<MeteoBlueParameterGroup> MeteoBlueParametersReference
        {
            get; set;
        }

        /// <summary>
        /// The name of the related RaCAST connector.
        /// This connector provides the connection the required information for downloading the data.
        /// </summary>
        [DataMember(Name = "Connector")]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Connector")]
        private Em2s.EntityReference<MeteoBlueConnector> ConnectorReference
        {
            get; set;
        }

        /// <summary>
        /// A reference to the grid to be used. It should be the same as the grid where the influx generators are gridded.
        /// </summary>
        [DataMember(Name = "Grid")]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Grid")]
        private Em2s.EntityReference<SpatialGridInflux> GridReference
        {
            get; set;
        }

        /// <summary>
        /// Constructs a SpatialTimeSeries
        /// </summary>
        /// <param name="context">The save changes context</param>
        /// <param name="updategridonly">Returns true in case the grid should be set to the new grid. All the
        /// meta data is already set, only the grid needs to be replaced.</param>
        /// <param name="model">The name of the model as links to the grid</param>
        /// <param name="parameter">The parameter where this spatialtimeseries represent</param>
        /// <returns>A spatial time series</returns>
        public Em2s.TimeSeries.SpatialTimeSeries ConstructSpatialTimeSeries(IInfluxEntitySaveChangesContext context, string model, MeteoBlueParameter parameter, out bool updategridonly)
        {
            // An existing series for this model and parameter is looked up first, so a second save
            // updates that series instead of adding a duplicate.
            var result = Find(context, this, model, parameter);
            var residentialGridCriteria = new Em2s.ObjectCriteria();
            residentialGridCriteria.Types.Add(typeof(RectangularRegularySpacedSpatialGrid));
            // This reads GridReference.Id.Value; OnValidate reports a grid reference that is not
            // set.
            var residentialGrid = context.Repository.Get<RectangularRegularySpacedSpatialGrid>(GridReference.Id.Value);
            // When no series exists yet and the grid cannot be loaded, the method returns null
            // with updategridonly false, and the caller adds nothing.
            if (result == null)
            {
                updategridonly = false;
                if (residentialGrid != null)
                {
                    // The name joins model and parameter, for example "model - temperature", so
                    // series stay distinct when several models share one parameter.
                    return new Em2s.TimeSeries.SpatialTimeSeries
                    {
                        Name = model + " - " + parameter.Name,
                        Parent = this,
                        Quantity = parameter.Quantity,
                        Source = new MeteoBlueSource()
                        {
                            DataConnector = Connector,
                            ModelName = model,
                            Parameter = parameter
                        },
                        SpatialGrid = residentialGrid
                    };

                }
            }
            else
            {
                // An existing series keeps its name, quantity and source; only its grid is pointed
                // at the grid that is currently configured.
                updategridonly = true;
                result.SpatialGrid = residentialGrid;
            }

            return result;
        }

        /// <summary>
        /// Validates the object
        /// </summary>
        /// <param name="context">the validation context</param>
        protected override void OnValidate(Em2s.IObjectValidationContext context)
        {
            // The constructor always creates the reference objects, so a reference is checked for
            // the entity it points to. An empty Models list passes these checks.
            base.OnValidate(context);
            if (ConnectorReference?.Id == null)
                context.AddError(new Em2s.ObjectValidationError(Em2s.ObjectValidationErrorType.NotSet, "Connector must not be null."));
            if (GridReference?.Id == null)
                context.AddError(new Em2s.ObjectValidationError(Em2s.ObjectValidationErrorType.NotSet, "Grid must not be null."));
            if (Models == null)
                context.AddError(new Em2s.ObjectValidationError(Em2s.ObjectValidationErrorType.NotSet, "One or more models must be specified."));
            if (MeteoBlueParametersReference?.Id == null)
                context.AddError(new Em2s.ObjectValidationError(Em2s.ObjectValidationErrorType.NotSet, "Parameters must not be null."));
        }

        /// <summary>
        /// Tries to find a previously added SpatialTimeSeries
        /// </summary>
        /// <param name="context">The save changes context</param>
        /// <param name="entity">The MeteoBlueEntity that should hold the timeseries</param>
        /// <param name="model">The weather model name</param>
        /// <param name="parameter">The parameter</param>
        protected Em2s.TimeSeries.SpatialTimeSeries Find(IInfluxEntitySaveChangesContext context, MeteoBlueEntity entity, string model, MeteoBlueParameter parameter)
        {
            // Series are matched through their MeteoBlueSource on model name and parameter; series
            // with any other kind of source are ignored.
            var ts = context.GetChildren<Em2s.TimeSeries.SpatialTimeSeries>(Id).Select(d => d.Source).OfType<MeteoBlueSource>().Where(x => x.ModelName == model && x.Parameter == parameter);
            // If several series match, the first one wins.
            return ts.Any() ? (Em2s.TimeSeries.SpatialTimeSeries)ts.First().TimeSeries : null;
        }

        /// <summary>
        /// Called before the entity is saved by Influx
        /// </summary>
        /// <param name="context">the influx entity save changes context</param>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            var repo = context.Repository;
            var meteoblueAndQuantityCriteria = new Em2s.ObjectCriteria();
            meteoblueAndQuantityCriteria.Types.AddRange(new[] { typeof(MeteoBlueParameter), typeof(MeteoBlueParameterGroup), typeof(RectangularSpatialGrid), typeof(MeteoBlueConnector), typeof(Em2s.Quantity) });
            // The result is discarded. The call loads parameters, groups, grids, connectors and
            // quantities in one query so that the lookups below can resolve those references.
            repo.Get(meteoblueAndQuantityCriteria);

            var meteoblueParameterGroupCriteria = new Em2s.ObjectCriteria();
            meteoblueParameterGroupCriteria.Types.Add(typeof(MeteoBlueParameterGroup));
            // This throws when the parameter group reference has no id set.
            meteoblueParameterGroupCriteria.ObjectIds.Add(MeteoBlueParametersReference.Id.Value);
            var parameterGroup = repo.Get(meteoblueParameterGroupCriteria).Cast<MeteoBlueParameterGroup>().FirstOrDefault();
            if (parameterGroup != null)
            {
                var parameters = parameterGroup.MeteoBlueParameters;
                var quantityAndStandardQuantityCriteria = new Em2s.ObjectCriteria();
                quantityAndStandardQuantityCriteria.Types.Add(typeof(Em2s.StandardQuantity));
                // Only standard quantities are loaded, so a parameter whose quantity is of another
                // kind gets no series.
                var quantities = repo.Get(quantityAndStandardQuantityCriteria).ToList().Cast<Em2s.StandardQuantity>();

                var influxGeneratorCriteria = new Em2s.ObjectCriteria();
                influxGeneratorCriteria.Types.Add(typeof(MeteoBlueParameter));
                // This list is not read further down in the method.
                var influxGenerators = repo.Get(influxGeneratorCriteria).ToList().Cast<MeteoBlueParameter>();

                // One series is created or updated for every pair of model and parameter. For
                // example, 2 models and 3 parameters give 6 series.
                foreach (var model in Models)
                {
                    foreach (var parameter in parameters)
                    {
                        // SingleOrDefault throws if two standard quantities share an id. A
                        // parameter or quantity that is null matches nothing and is skipped.
                        if (quantities.SingleOrDefault(d => d.Id.Equals(parameter?.Quantity?.Id)) != null)
                        {
                            var updategridonly = false;
                            var sts = ConstructSpatialTimeSeries(context, model, parameter, out updategridonly);
                            if (sts == null)
                            {
                                continue;
                            }

                            if (!updategridonly)
                            {
                                repo.Add(sts);
                            }
                            else
                            {
                                repo.Update(sts);
                            }
                        }
                    }
                }
            }
        }
    }
}
