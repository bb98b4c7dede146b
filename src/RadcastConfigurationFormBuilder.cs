/*
 * Declares the configuration form metadata for AROME sources. It shows their data connector and
 * the top-bottom and left-right inversion flags.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using FendaVia.Influx.Radcast.MeteoFrance.Arome;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    ///     Form builder for products
    /// </summary>
    public class RadcastConfigurationFormBuilder : IFormMetadataBuilder
    {
        #region IFormMetadataBuilder Membres

        /// <inheritdoc />
        public void Configure(IFormMetadataService metadataService)
        {
            // The service is checked through ValidationHelper before any form metadata is declared
            // on it.
            ValidationHelper.IsNotNull(metadataService);

            // AROME
            metadataService.ForType<AromeSource>()
                .Show(e => e.DataConnector)
                .Show(e => e.InvertTopBottom)
                .Show(e => e.InvertLeftRight);
        }

        #endregion
    }
}
