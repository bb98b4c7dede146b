using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Represents a parameter provided by meteoblue API
    /// </summary>
    [KnownType(typeof(MeteoBlueParameter))]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueParameter")]
    public class MeteoBlueParameter : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the MeteoBlueParameter class
        /// </summary>
        public MeteoBlueParameter()
        {
            // The quantity is stored as a reference, so only its id is serialized with the
            // parameter.
            QuantityReference = new EntityReference<Quantity>();
        }

        /// <summary>
        /// Gets or sets the parameter name as specified in the meteobkue API.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "MeteoBlueParameterName")]
        [Required]
        public string ParameterName { get; set; }

        /// <summary>
        /// Gets or sets the Quantity of this meteoblue parameter.
        /// </summary>
        public Quantity Quantity
        {
            // The getter returns whatever the reference currently resolves to, which can be null
            // until the repository has loaded the quantity.
            get => QuantityReference.Instance;
            set => QuantityReference.Instance = value;
        }

        /// <summary>
        /// Reference to the Quantity of the parameter
        /// </summary>
        [DataMember(Name = "Quantity")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Quantity")]
        [Required]
        private EntityReference<Quantity> QuantityReference { get; set; }
    }
}
