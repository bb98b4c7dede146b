// Stand-in for the data platform (not the platform itself): modules, their initialization and
// starting contexts, the configurator registrations and the configuration form metadata.
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Em2s.Runtime
{
    public class RuntimeInitializationContext
    {
        public RuntimeFeatures Features { get; } = new RuntimeFeatures();
    }

    public class RuntimeFeatures
    {
        public ConfiguratorOptions ConfiguratorOptions { get; } = new ConfiguratorOptions();
    }
}

namespace FendaVia.Influx.Module
{
    public abstract class InfluxModule
    {
        /// <summary>Initializes the module, as the platform does when it loads it.</summary>
        public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }

        /// <summary>Called once the entities are loaded, before the tasks run.</summary>
        public virtual void Starting(IExecutionApplicationModuleStartingContext context)
        {
        }
    }

    public class InfluxCoreModule : InfluxModule
    {
    }
}

namespace Lordetro.Em2s.Application.BuildingBlocks
{
    public interface IExecutionApplicationModuleStartingContext
    {
        EntityStore EntityStore { get; }

        T GetService<T>();
    }

    public class ModuleStartingContext : IExecutionApplicationModuleStartingContext
    {
        public ModuleStartingContext(EntityStore entityStore)
        {
            EntityStore = entityStore;
        }

        public EntityStore EntityStore { get; }

        public TaskRegistrationService TaskRegistrationService { get; } = new TaskRegistrationService();

        public T GetService<T>() => TaskRegistrationService is T service ? service : EntityStore.GetService<T>();
    }
}

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(Type moduleType)
        {
            ModuleType = moduleType;
        }

        public Type ModuleType { get; }
    }
}

namespace Lordetro.Em2s.Application.Configurator
{
    /// <summary>What the modules registered with the configurator.</summary>
    public class ConfiguratorOptions
    {
        public List<Assembly> EntityAssemblies { get; } = new List<Assembly>();

        public List<Type> Objects { get; } = new List<Type>();

        public List<Type> FormMetadataBuilders { get; } = new List<Type>();

        public void RegisterObjectEntitiesFromAssembly(Assembly assembly)
        {
            if (!EntityAssemblies.Contains(assembly))
            {
                EntityAssemblies.Add(assembly);
            }
        }

        public void RegisterObject<T>() => Objects.Add(typeof(T));

        public void RegisterConfiguratorFormMetadataBuilder<T>() where T : IFormMetadataBuilder, new() => FormMetadataBuilders.Add(typeof(T));
    }

    public static class ConfiguratorFeatureExtensions
    {
        public static void Configurator(this RuntimeFeatures features, Action<ConfiguratorOptions> configure) => configure(features.ConfiguratorOptions);
    }
}

namespace Lordetro.Em2s.Configuration.Services
{
    public interface IFormMetadataBuilder
    {
        void Configure(IFormMetadataService metadataService);
    }

    public enum AllFieldsBehavior
    {
        Hide,
        ShowReadonly
    }

    public interface IFormMetadataService
    {
        FormTypeMetadata<T> ForType<T>();

        FormTypeMetadata<T> ForType<T>(AllFieldsBehavior allFieldsBehavior);
    }

    /// <summary>Records, per type, the fields that the form builders show.</summary>
    public class FormMetadataService : IFormMetadataService
    {
        public Dictionary<Type, List<string>> ShownFields { get; } = new Dictionary<Type, List<string>>();

        public Dictionary<Type, AllFieldsBehavior> OtherFields { get; } = new Dictionary<Type, AllFieldsBehavior>();

        public FormTypeMetadata<T> ForType<T>() => ForType<T>(AllFieldsBehavior.Hide);

        public FormTypeMetadata<T> ForType<T>(AllFieldsBehavior allFieldsBehavior)
        {
            OtherFields[typeof(T)] = allFieldsBehavior;
            if (!ShownFields.TryGetValue(typeof(T), out List<string> fields))
            {
                ShownFields[typeof(T)] = fields = new List<string>();
            }

            return new FormTypeMetadata<T>(fields);
        }
    }

    public class FormTypeMetadata<T>
    {
        private readonly List<string> fields;
        private string group;

        internal FormTypeMetadata(List<string> fields)
        {
            this.fields = fields;
        }

        /// <summary>Shows the field, as "Group/Field" inside a group.</summary>
        public FormTypeMetadata<T> Show<TField>(Expression<Func<T, TField>> field)
        {
            string name = ((MemberExpression)field.Body).Member.Name;
            fields.Add(group == null ? name : group + "/" + name);
            return this;
        }

        public FormTypeMetadata<T> BeginGroup(string title, bool expanded)
        {
            group = title;
            return this;
        }

        public FormTypeMetadata<T> EndGroup()
        {
            group = null;
            return this;
        }
    }
}
