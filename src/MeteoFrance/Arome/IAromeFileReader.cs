/*
 * Contract that turns a zip file into forecast data for a source.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome;
public interface IAromeFileReader
{
    AromeForecastData ProcessZip(string fileName, AromeSource source);
}
