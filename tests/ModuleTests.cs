/*
 * Checks that each Radcast module, once initialized on a new RuntimeInitializationContext,
 * registers exactly its connector and source types, the shared entity assembly and its form
 * builder. It also checks that the two form builders show the expected fields. The assembly
 * attribute below makes the whole test assembly run one test at a time. The Calamar test that
 * changes the current directory and the tests that inspect the shared temp directory rely on this.
 */
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Module;
using FendaVia.Influx.Radcast;
using FendaVia.Influx.Radcast.MeteoFrance;
using FendaVia.Influx.Radcast.MeteoFrance.Arome;
using FendaVia.Influx.Radcast.MeteoFrance.ETP;
using FendaVia.Influx.Radcast.MeteoFrance.Pluvio;
using Lordetro.Em2s.Configuration.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Radcast.Tests;

public class ModuleTests
{
    /// <summary>
    /// Each row gives a module, the types it must register, and its form builder, or null when it
    /// has none.
    /// </summary>
    [Theory]
    [InlineData(typeof(AromeModule), new[] { typeof(AromeConnector), typeof(AromeSource) }, typeof(RadcastConfigurationFormBuilder))]
    [InlineData(typeof(CalarmarModule), new[] { typeof(CalamarConnector), typeof(CalamarSource), typeof(CalamarZipSource) }, null)]
    [InlineData(typeof(EtpModule), new[] { typeof(EtpConnector), typeof(EtpSource) }, null)]
    [InlineData(typeof(PluvioModule), new[] { typeof(PluvioConnector), typeof(PluvioSource) }, null)]
    [InlineData(typeof(PanthereModule), new[] { typeof(PanthereConnector), typeof(PanthereSource) }, null)]
    [InlineData(typeof(MeteoBlueModule), new[] { typeof(MeteoBlueConnector), typeof(MeteoBlueSource), typeof(MeteoBlueConnectorFileProvider), typeof(MeteoBlueConnectorFTPFileProvider), typeof(MeteoBlueConnectorWebServiceProvider) }, typeof(MeteoBlueConfigurationFormBuilder))]
    public void Initializing_a_module_registers_its_types_and_form_builder(Type moduleType, Type[] objects, Type formBuilder)
    {
        var context = new RuntimeInitializationContext();
        ((InfluxModule)Activator.CreateInstance(moduleType)).Initialize(context);

        var options = context.Features.ConfiguratorOptions;
        // Distinct and ordering by name make the check ignore registration order and any type
        // registered twice, while still requiring the same set of types.
        Assert.Equal(objects.OrderBy(t => t.Name), options.Objects.Distinct().OrderBy(t => t.Name));
        // Every module is expected to register only the assembly that holds CalamarSource.
        Assert.Equal([typeof(CalamarSource).Assembly], options.EntityAssemblies);
        Assert.Equal(formBuilder == null ? [] : [formBuilder], options.FormMetadataBuilders);
    }

    [Fact]
    public void The_form_builders_show_the_fields_they_name()
    {
        var service = new FormMetadataService();
        new RadcastConfigurationFormBuilder().Configure(service);
        new MeteoBlueConfigurationFormBuilder().Configure(service);

        // The order of the fields matters, since the names are compared as sequences; the
        // MeteoBlueParameter fields carry a group prefix before the slash.
        Assert.Equal(["DataConnector", "InvertTopBottom", "InvertLeftRight"], service.ShownFields[typeof(AromeSource)]);
        Assert.Equal(["URL", "ApiKey"], service.ShownFields[typeof(MeteoBlueConnectorWebServiceProvider)]);
        Assert.Equal(["FileNamePattern", "DatePattern", "DateRegex", "LocationRegex"], service.ShownFields[typeof(MeteoBlueConnectorFileProvider)]);
        Assert.Equal(8, service.ShownFields[typeof(MeteoBlueConnectorFTPFileProvider)].Count);
        Assert.Equal(["Parameter's settings/ParameterName", "Parameter's settings/Quantity"], service.ShownFields[typeof(MeteoBlueParameter)]);
        Assert.Equal(AllFieldsBehavior.ShowReadonly, service.OtherFields[typeof(MeteoBlueParameter)]);
        Assert.Throws<ArgumentNullException>(() => new RadcastConfigurationFormBuilder().Configure(null));
    }
}
