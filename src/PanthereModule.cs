/*
 * Plugs the Panthere import into the application. During initialization it registers the
 * assembly's entities and the connector and source types with the configurator. At startup it
 * registers one PanthereTask per connector whose scheduler is enabled, keyed by the connector's
 * name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Module;
using FendaVia.Influx.Radcast.Panthere;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    ///     Panthere import module
    /// </summary>
    [ModuleDependency(typeof(InfluxCoreModule))]
    [ExcludeFromCodeCoverage]
    public class PanthereModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);
            // Registration happens inside the configurator callback, after the base module has
            // initialized.
            context.Features.Configurator(
                options =>
                {
                    options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);
                    options.RegisterObject<PanthereConnector>();
                    options.RegisterObject<PanthereSource>();
                });
        }

        /// <inheritdoc />
        public override void Starting(IExecutionApplicationModuleStartingContext context)
        {
            base.Starting(context);
            ITaskRegistrationService service = context.GetService<ITaskRegistrationService>();
            // A connector whose scheduler is null counts as disabled and gets no task.
            foreach (PanthereConnector connector in context.EntityStore.GetEntities<PanthereConnector>().Where(c => c.InfluxScheduler?.Enable ?? false))
            {
                // Runs of one connector never overlap, the first run starts right after startup,
                // and the start and end of each run are not traced.
                TaskConfiguration configuration = new TaskConfiguration(connector.InfluxScheduler)
                {
                    AllowConcurrentExecution = false, RunImmediatelyAfterStartup = true, DisplayTraceOfStartAndEnd = false
                };
                service.RegisterTask(connector.Name, new PanthereTask(connector), configuration);
            }
        }
    }
}
