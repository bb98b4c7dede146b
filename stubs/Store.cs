// Stand-in for the data platform (not the platform itself): the in-memory entity store, its
// repository and the execution repository.
using System.Reflection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Influx;

namespace FendaVia.Em2s
{
    /// <summary>Holds the configured entities and the platform services.</summary>
    public class EntityStore : ISimulationLoadingContext
    {
        internal readonly List<object> entities = new List<object>();
        private readonly List<object> services = new List<object>();

        public EntityStore()
        {
            Repository = new EntityRepository(this);
            services.Add(new ExecutionRepository());
        }

        public EntityRepository Repository { get; }

        public IEnumerable<object> Entities => entities;

        public IEnumerable<T> GetEntities<T>() => entities.OfType<T>();

        public T GetService<T>() => services.OfType<T>().FirstOrDefault();

        /// <summary>Runs the validation hooks of every entity and returns the errors.</summary>
        public List<ObjectValidationError> Validate()
        {
            var context = new ObjectValidationContext();
            GetEntities<InfluxEntity>().ToList().ForEach(e => e.Validate(context));
            return context.Errors;
        }

        /// <summary>Initializes each connector, as the platform does when it loads them.</summary>
        public void Load() => GetEntities<DataConnector>().ToList().ForEach(c => c.OnInitializing(this));
    }

    /// <summary>Adds and updates entities of the store, running their save hooks.</summary>
    public class EntityRepository : IEntitySavingContext, IInfluxEntitySaveChangesContext
    {
        private readonly EntityStore store;

        internal EntityRepository(EntityStore store)
        {
            this.store = store;
        }

        EntityRepository IEntitySavingContext.Repository => this;

        EntityRepository IInfluxEntitySaveChangesContext.Repository => this;

        public T Get<T>(Guid id) where T : InfluxEntity => store.GetEntities<T>().FirstOrDefault(e => e.Id == id);

        public IEnumerable<object> Get(ObjectCriteria criteria) =>
            store.GetEntities<InfluxEntity>().Where(e =>
                (criteria.Types.Count == 0 || criteria.Types.Any(t => t.IsInstanceOfType(e))) &&
                (criteria.ObjectIds.Count == 0 || criteria.ObjectIds.Contains(e.Id))).ToList();

        public IEnumerable<T> GetChildren<T>(Guid parentId) => store.GetEntities<T>().Where(e => (e as InfluxEntity)?.Parent?.Id == parentId).ToList();

        public void Add(InfluxEntity entity)
        {
            if (store.entities.Contains(entity))
            {
                throw new InvalidOperationException($"{entity.Name ?? entity.GetType().Name} is already in the store.");
            }

            store.entities.Add(entity);
            Save(entity);
        }

        public void Update(InfluxEntity entity)
        {
            if (!store.entities.Contains(entity))
            {
                throw new InvalidOperationException($"{entity.Name ?? entity.GetType().Name} is not in the store.");
            }

            Save(entity);
        }

        private void Save(InfluxEntity entity)
        {
            entity.OnSaveInfluxEntity(this);
            (entity as DataConnector)?.OnSave(this);
        }
    }
}

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionRepository
    {
        void Save(InfluxEntity entity);
    }

    /// <summary>One run of a connector, and its fault when it failed.</summary>
    public record ConnectorRun(string Connector, DateTime Start, DateTime End, Exception Fault);

    /// <summary>Keeps the [ExecutionPersistable] values of each saved entity, and the connector runs.</summary>
    public class ExecutionRepository : IExecutionRepository
    {
        public Dictionary<Guid, Dictionary<string, object>> SavedValues { get; } = new Dictionary<Guid, Dictionary<string, object>>();

        public List<ConnectorRun> Runs { get; } = new List<ConnectorRun>();

        public void Save(InfluxEntity entity)
        {
            SavedValues[entity.Id] = entity.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.IsDefined(typeof(ExecutionPersistableAttribute)))
                .ToDictionary(p => p.Name, p => p.GetValue(entity));
        }
    }
}
