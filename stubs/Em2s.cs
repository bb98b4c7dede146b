// Stand-in for the data platform (not the platform itself): its core entity types, references,
// criteria and validation.
using FendaVia.Influx;

namespace FendaVia.Em2s
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Quantity : InfluxEntity
    {
    }

    public class StandardQuantity : Quantity
    {
    }

    /// <summary>A reference to another entity, kept by its id.</summary>
    public class EntityReference<T> where T : InfluxEntity
    {
        private T instance;

        public Guid? Id { get; private set; }

        public T Instance
        {
            get => instance;
            set
            {
                instance = value;
                Id = value?.Id;
            }
        }
    }

    public class EntityCollection<T>
    {
        public IList<T> Collection { get; } = new List<T>();
    }

    public class ObjectCriteria
    {
        public List<Type> Types { get; } = new List<Type>();

        public List<Guid> ObjectIds { get; } = new List<Guid>();
    }

    public enum ObjectValidationErrorType
    {
        Error,
        ValidationFailed,
        Explicit,
        NotSet,
        BadConfiguration
    }

    public class ObjectValidationError
    {
        public ObjectValidationError(ObjectValidationErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public ObjectValidationErrorType Type { get; }

        public string Message { get; }

        public override string ToString() => $"{Type}: {Message}";
    }

    public interface IObjectValidationContext
    {
        void AddError(ObjectValidationError error);

        void CheckEntityReferenceIsNotNull<T>(object entity, EntityReference<T> reference) where T : InfluxEntity;
    }

    /// <summary>Collects the errors that the validation hooks report.</summary>
    public class ObjectValidationContext : IObjectValidationContext
    {
        public List<ObjectValidationError> Errors { get; } = new List<ObjectValidationError>();

        public void AddError(ObjectValidationError error) => Errors.Add(error);

        public void CheckEntityReferenceIsNotNull<T>(object entity, EntityReference<T> reference) where T : InfluxEntity
        {
            if (reference?.Instance == null)
            {
                AddError(new ObjectValidationError(ObjectValidationErrorType.NotSet, $"{entity.GetType().Name}: the {typeof(T).Name} is not set."));
            }
        }
    }

    public interface IEntitySavingContext
    {
        EntityRepository Repository { get; }
    }

    public interface ISimulationLoadingContext
    {
        IEnumerable<object> Entities { get; }
    }

    public enum ConnectorStatus
    {
        Unknown,
        Connecting,
        Disconnected,
        Running,
        Working,
        InProgress,
        Processing,
        Operating,
        Ok,
        Success,
        Succeeded,
        Failed,
        Faulted,
        InError,
        ExecutionError
    }

    public abstract class DataConnector : InfluxEntity
    {
        public ConnectorStatus Status { get; set; }

        /// <summary>Called when the platform loads the entities, before any run.</summary>
        protected internal virtual void OnInitializing(ISimulationLoadingContext context)
        {
        }

        /// <summary>Called when the connector is saved through the repository.</summary>
        protected internal virtual void OnSave(IEntitySavingContext context)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class LocalizableDisplayNameAttribute : Attribute
    {
        public LocalizableDisplayNameAttribute(Type resourceType, string resourceKey)
        {
            ResourceType = resourceType;
            ResourceKey = resourceKey;
        }

        public Type ResourceType { get; }

        public string ResourceKey { get; }
    }
}

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Marks a member that the configurator edits and saves.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationPersistableAttribute : Attribute
    {
    }

    /// <summary>Marks a member that the execution repository saves between runs.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExecutionPersistableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PositiveValueAttribute : Attribute
    {
        public PositiveValueAttribute(bool includeZero)
        {
            IncludeZero = includeZero;
        }

        public bool IncludeZero { get; }
    }
}
