/*
 * Registers form metadata for the MeteoBlue web service provider, file provider, FTP file provider
 * and parameter types. Each registration is chained on one builder: it starts from
 * AllFieldsBehavior.ShowReadonly and then lists the properties to show, in display order.
 */
using System.Linq.Expressions;
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Radcast.MeteoFrance;

public  class MeteoBlueConfigurationFormBuilder : IFormMetadataBuilder
{
    public void Configure(IFormMetadataService metadataService)
    {
        // The argument is checked before any of the four registrations is made.
        ValidationHelper.IsNotNull(metadataService);
        metadataService.ForType<MeteoBlueConnectorWebServiceProvider>(AllFieldsBehavior.ShowReadonly)
                       .Show(e => e.URL)
                       .Show(e => e.ApiKey);

        metadataService.ForType<MeteoBlueConnectorFileProvider>(AllFieldsBehavior.ShowReadonly)
                       .Show(e => e.FileNamePattern)
                       .Show(e => e.DatePattern)
                       .Show(e => e.DateRegex)
                       .Show(e => e.LocationRegex);

        // The FTP provider repeats the four file-matching fields of the file provider, then adds
        // the credentials and the SSL and proxy flags.
        metadataService.ForType<MeteoBlueConnectorFTPFileProvider>(AllFieldsBehavior.ShowReadonly)
                       .Show(e => e.FileNamePattern)
                       .Show(e => e.DatePattern)
                       .Show(e => e.DateRegex)
                       .Show(e => e.LocationRegex)
                       .Show(e => e.Username)
                       .Show(e => e.Password)
                       .Show(e => e.UseSsl)
                       .Show(e => e.UseProxy);

        // The parameter fields sit inside a group titled with the localized ParameterSettings
        // string, which EndGroup closes.
        metadataService.ForType<MeteoBlueParameter>(AllFieldsBehavior.ShowReadonly)
                       .BeginGroup(MeteoFranceResourcesUI.ParameterSettings, true)
                       .Show(e => e.ParameterName)
                       .Show(e => e.Quantity)
                       .EndGroup();
    }
}
