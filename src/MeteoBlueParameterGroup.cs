using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Reprecents a  collection of parameters provided by meteoblue API
    /// </summary>
    [KnownType(typeof(MeteoBlueParameterGroup))]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueParameterGroup")]
    public class MeteoBlueParameterGroup : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeteoBlueParameterGroup"/> class.
        /// </summary>
        public MeteoBlueParameterGroup()
        {
            // The collection is created here so that MeteoBlueParameters is never null on a new
            // group.
            MeteoBlueParameterCollection = new EntityCollection<MeteoBlueParameter>();
        }

        /// <summary>
        /// Gets the collection of meteoblue parameters.
        /// </summary>
        public IList<MeteoBlueParameter> MeteoBlueParameters
        {
            // This returns the live list inside the entity collection, so adding or removing items
            // changes the group itself.
            get => MeteoBlueParameterCollection.Collection;
        }

        /// <summary>
        /// Reference to the collection of meteoblue parameters
        /// </summary>
        [DataMember(Name = "MeteoBlueParameters")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueParameters")]
        [Required]
        private EntityCollection<MeteoBlueParameter> MeteoBlueParameterCollection { get; set; }
    }
}
