/*
 * Checks the weather forecast connector, which reads an XML file of prev elements with a VALIDITE
 * date and RR, RR3 or RR6 precipitation. The rows are built by Prevs and the XML by Xml. The run
 * test saves a station with a connector, runs twice, and checks that the hourly series was filled
 * once, that RR3 and RR6 totals were spread over hours, and that the last acquisition date was
 * stored and the file cleared. The theory checks that WeatherForecastFileReader.ProcessFile
 * rejects a missing band, an empty or non-numeric value, and a prev without date.
 */
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Radcast.MeteoFrance;
using FendaVia.Influx.Radcast.MeteoFrance.WeatherForecast.File;
using FendaVia.Influx.TimeSeries;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class WeatherForecastTests
{
    /// <summary>Hourly RR up to two days after the first day's midnight, RR3 up to the third day at
    /// 18:00, RR6 after it, 67 in all (the reader leaves out the 64th and the last).</summary>
    private static List<string[]> Prevs(DateTime first, bool rr3Band = true)
    {
        var prevs = new List<string[]>();
        // Hourly rows run through the day two days after first; RR3 rows end on the third day at
        // 18:00.
        DateTime hourlyEnd = first.Date.AddDays(2), threeHourlyEnd = first.Date.AddDays(3).AddHours(18);
        for (DateTime time = first; time <= hourlyEnd; time = time.AddHours(1))
        {
            // Each row holds VALIDITE, RR, RR3 and RR6; an empty string marks a missing value.
            prevs.Add([Local(time), "0.5", "", ""]);
        }

        for (DateTime time = hourlyEnd.AddHours(3); rr3Band && time <= threeHourlyEnd; time = time.AddHours(3))
        {
            prevs.Add([Local(time), "", "6", ""]);
        }

        // RR6 rows are added until there are 67 rows in all.
        for (DateTime time = threeHourlyEnd.AddHours(6); prevs.Count < 67; time = time.AddHours(6))
        {
            prevs.Add([Local(time), "", "", "1.2"]);
        }

        return prevs;
    }

    /// <summary>
    /// VALIDITE dates are in local time as yyyyMMddHHmm.
    /// </summary>
    private static string Local(DateTime utc) => utc.ToLocalTime().ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

    /// <summary>The file, its rows and their values written one after the other, an empty value as an
    /// empty element.</summary>
    private static string Xml(DateTime issue, List<string[]> prevs) =>
        $"<?xml version=\"1.0\"?>\n<previsions>\n<dateheure>{issue.ToLocalTime().ToString("dd/MM/yyyy - HH'h'mm' loc.'", CultureInfo.InvariantCulture)}</dateheure>\n" +
        string.Concat(prevs.Select(p => $"<prev>{(p[0] == null ? "" : $"<VALIDITE>{p[0]}</VALIDITE>")}{Element("RR", p[1])}{Element("RR3", p[2])}{Element("RR6", p[3])}</prev>")) + "\n</previsions>\n";

    /// <summary>
    /// An empty value is written as a self-closing element.
    /// </summary>
    private static string Element(string name, string value) => value == "" ? $"<{name}/>" : $"<{name}>{value}</{name}>";

    [Fact]
    public void Saving_gives_the_station_a_series_and_a_run_saves_the_hourly_forecast()
    {
        using var folder = new TempFolder();
        DateTime issue = Minute(-30);
        DateTime first = issue.AddHours(1);
        var prevs = Prevs(first);
        folder.File("forecast.xml", Xml(issue, prevs));
        var store = new EntityStore();
        var station = new WeatherStation { Name = "Bordeaux" };
        var connector = new WeatherForecastConnector { Name = "forecast", WeatherStation = station, Url = folder.Path, FileNameFilter = "*.xml" };
        store.Repository.Add(station);
        store.Repository.Add(connector);

        // Adding the connector already gave the station a precipitation series with an
        // AcquiredScalarDataSource.
        var source = Assert.IsType<AcquiredScalarDataSource>(station.PrecipitationTimeSeries.Source);
        Run(store, connector);
        // The count below matches one file's worth, so the second run adds no samples.
        Run(store, connector);

        // the hourly values, the RR3 totals over 3 hours, the RR6 totals but two over 6 hours
        Assert.Equal(prevs.Count(p => p[1] != "") + (prevs.Count(p => p[2] != "") * 3) + ((prevs.Count(p => p[3] != "") - 2) * 6), source.Samples.Count);
        Assert.Equal(first, source.Samples[0].Time);
        DateTime firstRR3 = first.Date.AddDays(2).AddHours(3);
        // An RR3 total of 6 is spread as 2.0 over each of the three hours ending at its time.
        Assert.Equal([2.0, 2.0, 2.0], source.Samples.Where(s => s.Time > firstRR3.AddHours(-3) && s.Time <= firstRR3).Select(s => s.Value));
        Assert.Equal(issue, source.ForecastReferenceTime);
        Assert.Equal(issue, connector.LastAcquisitionDate);
        // The acquisition date is also persisted in the ExecutionRepository under the connector's
        // id.
        Assert.Equal(issue, store.GetService<ExecutionRepository>().SavedValues[connector.Id]["LastAcquisitionDate"]);
        Assert.Empty(Directory.GetFiles(FendaVia.Influx.InfluxEnvironment.TempDirectory, "forecast.xml"));
    }

    [Theory]
    [InlineData("no RR3 band", typeof(FormatException))]
    [InlineData("empty RR", typeof(Exception))]
    [InlineData("RR not a number", typeof(FormatException))]
    [InlineData("no VALIDITE", typeof(FormatException))]
    public void The_reader_rejects_a_missing_band_a_missing_or_wrong_value_and_a_prev_without_date(string fault, Type exception)
    {
        using var folder = new TempFolder();
        DateTime issue = Minute(-30);
        // "no RR3 band" leaves the RR3 rows out entirely.
        var prevs = Prevs(issue.AddHours(1), fault != "no RR3 band");
        if (fault != "no RR3 band")
        {
            // Row 5 gets an empty RR, a non-numeric RR, or a null date, which drops its VALIDITE
            // element.
            prevs[5][fault == "no VALIDITE" ? 0 : 1] = fault == "empty RR" ? "" : fault == "no VALIDITE" ? null : "abc";
        }

        Assert.Throws(exception, () => WeatherForecastFileReader.ProcessFile(folder.File("forecast.xml", Xml(issue, prevs))));
    }
}
