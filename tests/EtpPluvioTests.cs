/*
 * Checks the ETP and pluviometry sources, which read semicolon-separated files from a folder and
 * keep only the rows of one location or gauge. Each run test registers a connector and a scalar
 * series wrapping the source in a fresh EntityStore and runs the connector through Platform.Run.
 * It then checks the samples, the ForecastReferenceTime taken from the file stamps, whether files
 * were exported or cleared from the Influx temp directory, and the connector status. The remaining
 * tests call the ETP coordinate reader directly and check the validation messages of incomplete
 * sources.
 */
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Radcast.MeteoFrance.ETP;
using FendaVia.Influx.Radcast.MeteoFrance.Pluvio;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class EtpPluvioTests
{
    /// <summary>
    /// The run reaches the source only through the repository, so the connector and a series named
    /// "series" that wraps the source are both registered.
    /// </summary>
    private static EntityStore Store(FendaVia.Influx.Entities.InfluxDataConnector connector, TimeSeriesDataConnectorSource<double> source)
    {
        var store = new EntityStore();
        store.Repository.Add(connector);
        store.Repository.Add(new ScalarTimeSeries { Name = "series", Source = source });
        return store;
    }

    /// <summary>
    /// Two rows on the same day: one at 2°30'00 E, 45°30'00 N (2.5, 45.5) carrying the given value,
    /// and one at 3°00'00 carrying 9.9, which a location filter of (45.5, 2.5) must drop.
    /// </summary>
    private static string Etp(DateTime day, double value) =>
        $"LONGITUDE;LATITUDE;DATE;ETP\n2°30'00;45°30'00;{Stamp(day, "yyyyMMdd")};{value}\n3°00'00;45°30'00;{Stamp(day, "yyyyMMdd")};9.9\n";

    [Fact]
    public void Etp_files_give_the_daily_values_of_the_location_and_are_exported()
    {
        using var folder = new TempFolder();
        using var export = new TempFolder();
        // Two stamps ten minutes apart go into the file names; the later one is the expected
        // ForecastReferenceTime.
        DateTime first = DateTimeHelper.UtcNowInSeconds.AddMinutes(-20), second = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
        File.WriteAllText(Path.Combine(folder.Path, $"ETP_{Stamp(first)}.csv"), Etp(first.Date.AddDays(-2), 1.5), Encoding.Latin1);
        File.WriteAllText(Path.Combine(folder.Path, $"ETP_{Stamp(second)}.csv"), Etp(first.Date.AddDays(-1), 2.25), Encoding.Latin1);
        File.SetLastWriteTimeUtc(Path.Combine(folder.Path, $"ETP_{Stamp(first)}.csv"), first);
        var connector = new EtpConnector { Name = "etp" };
        var source = new EtpSource { DataConnector = connector, Url = folder.Path, FileNameFilter = "*.csv", LocationFilter = new Location(45.5, 2.5), Export = true, ExportFolder = export.Path };

        Run(Store(connector, source), connector);

        // Each file gives one daily sample, sorted by day: first.Date minus two days from the
        // first file, minus one day from the second.
        Assert.Equal([first.Date.AddDays(-2), first.Date.AddDays(-1)], source.Samples.Select(s => s.Time));
        Assert.Equal([1.5, 2.25], source.Samples.Select(s => s.Value));
        // The reference time comes from the newer file's name stamp, not from the dates inside the
        // rows.
        Assert.Equal(second, source.ForecastReferenceTime);
        Assert.Equal(2, Directory.GetFiles(export.Path).Length);
        // With export on, the ETP run is expected to end Disconnected, while the pluvio run below
        // ends Ok.
        Assert.Equal(ConnectorStatus.Disconnected, connector.Status);
    }

    [Fact]
    public void Pluvio_files_give_the_hourly_values_of_the_gauge_and_are_deleted()
    {
        using var folder = new TempFolder();
        DateTime first = DateTimeHelper.UtcNowInSeconds.AddMinutes(-20), second = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
        // Truncates first to its whole hour, e.g. 14:37:05 gives 14:00:00, because pluvio dates
        // are written to the hour as yyyyMMddHH.
        DateTime hour = first.Date.AddHours(first.Hour);
        // The first file holds a Bordeaux row two hours back and a row of gauge 33000000, which
        // PosteFilter "33281001" must drop.
        File.SetLastWriteTimeUtc(folder.File($"RR_{Stamp(first)}.csv", $"POSTE;NOM;DATE;RR\n33281001;Bordeaux;{Stamp(hour.AddHours(-2), "yyyyMMddHH")};0.4\n33000000;Other;{Stamp(hour, "yyyyMMddHH")};7\n"), first);
        File.SetLastWriteTimeUtc(folder.File($"RR_{Stamp(second)}.csv", $"POSTE;NOM;DATE;RR\n33281001;Bordeaux;{Stamp(hour.AddHours(-1), "yyyyMMddHH")};1.2\n"), second);
        var connector = new PluvioConnector { Name = "pluvio" };
        var source = new PluvioSource { DataConnector = connector, Url = folder.Path, FileNameFilter = "RR_*", PosteFilter = "33281001" };

        Run(Store(connector, source), connector);

        Assert.Equal([hour.AddHours(-2), hour.AddHours(-1)], source.Samples.Select(s => s.Time));
        Assert.Equal([0.4, 1.2], source.Samples.Select(s => s.Value));
        Assert.Equal(second, source.ForecastReferenceTime);
        // Files pass through the Influx temp directory, and none starting with RR_ may remain
        // after the run.
        Assert.Empty(Directory.GetFiles(InfluxEnvironment.TempDirectory, "RR_*"));
        Assert.Equal(ConnectorStatus.Ok, connector.Status);
    }

    [Fact]
    public void A_location_or_gauge_that_no_row_has_or_a_file_of_the_header_alone_saves_nothing_but_the_files_are_handled()
    {
        using var folder = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds.AddMinutes(-10);
        // The rows sit at latitude 45.5 while the source below filters on 44, so no row matches.
        File.WriteAllText(Path.Combine(folder.Path, $"ETP_{Stamp(stamp)}.csv"), Etp(stamp.Date, 1), Encoding.Latin1);
        folder.File($"RR_{Stamp(stamp)}.csv", $"POSTE;NOM;DATE;RR\n33000000;Other;{Stamp(stamp, "yyyyMMddHH")};7\n");
        // Header-only files of both kinds, matched by the ETP_* and RR_* filters.
        folder.File($"ETP_HEADER_{Stamp(stamp)}.csv", "LONGITUDE;LATITUDE;DATE;ETP\n");
        folder.File($"RR_HEADER_{Stamp(stamp)}.csv", "POSTE;NOM;DATE;RR\n");
        var etpConnector = new EtpConnector();
        var etp = new EtpSource { DataConnector = etpConnector, Url = folder.Path, FileNameFilter = "ETP_*", LocationFilter = new Location(44, 2.5) };
        var pluvioConnector = new PluvioConnector();
        var pluvio = new PluvioSource { DataConnector = pluvioConnector, Url = folder.Path, FileNameFilter = "RR_*", PosteFilter = "33281001" };

        Run(Store(etpConnector, etp), etpConnector);
        Run(Store(pluvioConnector, pluvio), pluvioConnector);

        Assert.Empty(etp.Samples);
        Assert.Empty(pluvio.Samples);
        // All four files share one stamp, so this pattern covers each of them left in the temp
        // directory.
        Assert.Empty(Directory.GetFiles(InfluxEnvironment.TempDirectory, "*_" + Stamp(stamp) + ".csv"));
    }

    [Fact]
    public void Etp_coordinates_are_degrees_minutes_and_seconds()
    {
        using var folder = new TempFolder();
        string path = Path.Combine(folder.Path, $"ETP_{Stamp(DateTime.UtcNow)}.csv");
        // 2°07'30 is 2 + 7/60 + 30/3600 = 2.125, and 45°30'36 is 45 + 0.5 + 0.01 = 45.51.
        File.WriteAllText(path, "LONGITUDE;LATITUDE;DATE;ETP\n2°07'30;45°30'36;20261201;1.5\n", Encoding.Latin1);

        var location = Assert.Single(EtpFileReader.ReadContent(path).Datas).Location;

        Assert.Equal(45.51, location.Latitude, 10);
        Assert.Equal(2.125, location.Longitude, 10);
    }

    [Fact]
    public void The_sources_report_a_missing_url_filter_export_folder_or_connector()
    {
        var etp = new ObjectValidationContext();
        // Export is on with no ExportFolder, and nothing else is set, so every check fails.
        new EtpSource { Export = true }.Validate(etp);
        var pluvio = new ObjectValidationContext();
        new PluvioSource { Export = true }.Validate(pluvio);
        var complete = new ObjectValidationContext();
        // Has a connector, url and poste and leaves export off, which is enough to pass.
        new PluvioSource { DataConnector = new PluvioConnector(), Url = "/data", PosteFilter = "1" }.Validate(complete);

        // Order matters: the ETP source reports the missing connector first, the pluvio source
        // last. NotSet errors are compared by type, the others by message.
        Assert.Equal(["NotSet", "If the results must be exported the output directory must be set", "The url must be set", "The location must be set"],
            etp.Errors.Select(e => e.Type == ObjectValidationErrorType.NotSet ? "NotSet" : e.Message));
        Assert.Equal(["If the results must be exported the output directory must be set", "The url must be set", "The poste must be set", "NotSet"],
            pluvio.Errors.Select(e => e.Type == ObjectValidationErrorType.NotSet ? "NotSet" : e.Message));
        Assert.Empty(complete.Errors);
    }
}
