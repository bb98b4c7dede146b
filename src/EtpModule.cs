/*
 * Registers the ETP connector and source types with the configurator when the module initializes,
 * after the core Influx module it depends on.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Influx.Radcast.MeteoFrance.ETP;
    using FendaVia.Influx.Module;
    using FendaVia.Em2s.Runtime;
    using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
    using Lordetro.Em2s.Application.Configurator;

    [ModuleDependency(typeof(InfluxCoreModule))]
    public class EtpModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);
            context.Features.Configurator(options =>
            {
                // Entity types from this assembly are registered first, then the two ETP types
                // explicitly.
                options.RegisterObjectEntitiesFromAssembly(this.GetType().Assembly);

                options.RegisterObject<EtpConnector>();
                options.RegisterObject<EtpSource>();
            });
        }
    }
}
