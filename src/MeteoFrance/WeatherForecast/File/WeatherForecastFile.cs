/*
 * Holds what one forecast file yields: its retrieval date and its samples. WeatherForecastData is
 * a separate date, tag and value record.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Radcast.MeteoFrance.WeatherForecast.File;

public class WeatherForecastData
{
    public DateTime Date { get; set; }
    public string Tag { get; set; }
    public double? Value { get; set; }
}

public class WeatherForecastFile
{
    public WeatherForecastFile()
    {
        // Datas starts as an empty array rather than null, so callers can iterate it directly.
        Datas = Array.Empty<DataSample<double>>();
    }

    public DateTime RetrievalDate { get; set; }

    public DataSample<double>[] Datas { get; set; }
}
