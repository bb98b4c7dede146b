/*
 * Registers the MeteoBlue connector, its source, its file, FTP and web service providers and its
 * configuration form builder with the configurator during module initialization, with the core
 * Influx module as a declared dependency.
 */
namespace FendaVia.Influx.Radcast
{
    using FendaVia.Influx.Radcast.MeteoFrance;
    using FendaVia.Influx.Module;
    using FendaVia.Em2s.Runtime;
    using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
    using Lordetro.Em2s.Application.Configurator;

    [ModuleDependency(typeof(InfluxCoreModule))]
    public class MeteoBlueModule : InfluxModule
    {
        /// <inheritdoc />
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            // Base initialization runs before any of this module's registrations.
            base.OnInitialize(context);
            context.Features.Configurator(options =>
            {
                // Registration of the assembly's entities comes before the explicit type
                // registrations.
                options.RegisterObjectEntitiesFromAssembly(this.GetType().Assembly);

                options.RegisterObject<MeteoBlueConnector>();
                options.RegisterObject<MeteoBlueSource>();
                options.RegisterObject<MeteoBlueConnector>();
                options.RegisterObject<MeteoBlueConnectorFileProvider>();
                options.RegisterObject<MeteoBlueConnectorFTPFileProvider>();
                options.RegisterObject<MeteoBlueConnectorWebServiceProvider>();
                options.RegisterConfiguratorFormMetadataBuilder<MeteoBlueConfigurationFormBuilder>();
            });
        }
    }
}
