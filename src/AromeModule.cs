/*
 * Registers the Arome types with the configurator when the runtime initializes this module, after
 * the base initialization runs. It first registers every object entity found in its own assembly,
 * then AromeConnector and AromeSource explicitly, and finally RadcastConfigurationFormBuilder as a
 * form metadata builder. The attribute declares a dependency on InfluxCoreModule.
 */
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Module;
using FendaVia.Influx.Radcast.MeteoFrance.Arome;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Module Arome
    /// </summary>
    [ModuleDependency(typeof(InfluxCoreModule))]
    public class AromeModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);

            context.Features.Configurator(
                options =>
                {
                    options.RegisterObjectEntitiesFromAssembly(this.GetType().Assembly);

                    options.RegisterObject<AromeConnector>();
                    options.RegisterObject<AromeSource>();

                    options.RegisterConfiguratorFormMetadataBuilder<RadcastConfigurationFormBuilder>();
                });
        }
    }
}
