/*
 * Registers the assembly's entities and the Pluvio connector and source types with the
 * configurator during initialization. Unlike PanthereModule it overrides no startup step, so it
 * adds no task registration of its own.
 */
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;
using FendaVia.Influx.Module;
using FendaVia.Influx.Radcast.MeteoFrance.Pluvio;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    ///     Pluvio import module
    /// </summary>
    [ModuleDependency(typeof(InfluxCoreModule))]
    public class PluvioModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(FendaVia.Em2s.Runtime.RuntimeInitializationContext context)
        {
            base.OnInitialize(context);
            context.Features.Configurator(
                options =>
                {
                    // Registers the assembly's entities first, then the Pluvio connector and
                    // source types explicitly.
                    options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);
                    options.RegisterObject<PluvioConnector>();
                    options.RegisterObject<PluvioSource>();
                });
        }
    }
}
