/*
 * Registers the Calamar types with the configurator when the runtime initializes this module,
 * after the base initialization runs. It registers every object entity from its own assembly, then
 * CalamarConnector, CalamarSource and CalamarZipSource explicitly. The attribute declares a
 * dependency on InfluxCoreModule.
 */
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Module Calamar
    /// </summary>
    [ModuleDependency(typeof(InfluxCoreModule))]
    public class CalarmarModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);

            context.Features.Configurator(
                options =>
                {
                    options.RegisterObjectEntitiesFromAssembly(this.GetType().Assembly);

                    options.RegisterObject<CalamarConnector>();
                    options.RegisterObject<CalamarSource>();
                    options.RegisterObject<CalamarZipSource>();
                });
        }
    }
}
