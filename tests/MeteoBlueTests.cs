/*
 * Checks the MeteoBlue connector, which turns one multimodel JSON per cell of a 2 by 2 grid into
 * spatial time series, one per model and standard parameter. Configure builds the grid, the
 * connector, a parameter group and an entity asking for models A and B. The file, FTP and
 * web-service provider tests each serve one JSON per cell and then go through
 * RunAndAssertTheFourSeries, which loads the store, runs the connector and checks values given by
 * the formula on Json. Further tests call MeteoBlueFileParser directly and check that a connector
 * on another grid fails validation.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Radcast;
using FendaVia.Influx.Spatial;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class MeteoBlueTests
{
    /// <summary>
    /// Three hourly UTC steps shared by the JSON "time" array and the expected sample times.
    /// </summary>
    private static readonly string[] Times = ["2026-12-14 10:00", "2026-12-14 11:00", "2026-12-14 12:00"];

    /// <summary>Temperature of model m at step t in cell (c, r): 100 m + 10 c + r + t / 10; the
    /// precipitation of model B at the last step is null.</summary>
    private static string Json(SpatialCell cell, string flat = null) =>
        "{\"metadata\":{\"name\":\"cell\",\"latitude\":" + Invariant(cell.Center.Latitude) + ",\"longitude\":" + Invariant(cell.Center.Longitude) +
        ",\"height\":10,\"timezone_abbrevation\":\"UTC\",\"utc_timeoffset\":0.0,\"models\":[\"A\",\"B\"],\"modelrun_utc\":[\"2026-12-14 00:00\",\"2026-12-14 06:00\"]}," +
        "\"multimodel\":{\"data_1h\":{\"time\":[\"" + string.Join("\",\"", Times) + "\"]," +
        "\"temperature\":[" + string.Join(",", new[] { 0, 1 }.Select(m => "[" + string.Join(",", Enumerable.Range(0, 3).Select(t => Invariant((100 * m) + (10 * cell.Column) + cell.Row + (t / 10.0)))) + "]")) + "]," +
        "\"precipitation\":[[1,2,3],[4,5,null]]" + (flat == null ? "" : ",\"flat\":" + flat) + "}}}";

    /// <summary>
    /// Invariant culture keeps a dot as decimal separator in both the JSON and the file names on
    /// any machine.
    /// </summary>
    private static string Invariant(double value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Stamp first, then the cell centre latitude and longitude; the provider regexes in the tests
    /// read both pieces back out of the name.
    /// </summary>
    private static string FileName(SpatialCell cell) => $"{Stamp(DateTime.UtcNow)}_{Invariant(cell.Center.Latitude)}_{Invariant(cell.Center.Longitude)}.json";

    /// <summary>
    /// Grid at (45, 2) with step 0.5 and 2 by 2 cells. Temperature and precipitation get a
    /// StandardQuantity and wind a plain Quantity, so only the first two produce series.
    /// </summary>
    private static (EntityStore, MeteoBlueConnector, MeteoBlueEntity) Configure(MeteoBlueConnectorProvider provider)
    {
        var store = new EntityStore();
        var grid = new RectangularRegularySpacedSpatialGrid(new Location(45, 2), 0.5, 2, 2);
        var connector = new MeteoBlueConnector { Name = "meteoblue", Grid = grid, Provider = provider };
        var group = new MeteoBlueParameterGroup();
        store.Repository.Add(grid);
        store.Repository.Add(connector);
        foreach (var (name, quantity) in new[] { ("temperature", new StandardQuantity()), ("precipitation", new StandardQuantity()), ("wind", new Quantity()) })
        {
            var parameter = new MeteoBlueParameter { Name = name, ParameterName = name, Quantity = quantity };
            store.Repository.Add(quantity);
            store.Repository.Add(parameter);
            group.MeteoBlueParameters.Add(parameter);
        }

        store.Repository.Add(group);
        var entity = new MeteoBlueEntity { Connector = connector, Grid = grid, ParameterGroup = group, Models = ["A", "B"] };
        store.Repository.Add(entity);
        return (store, connector, entity);
    }

    /// <summary>
    /// Series are named "model - parameter", e.g. "B - temperature".
    /// </summary>
    private static MeteoBlueSource Source(EntityStore store, string name) =>
        (MeteoBlueSource)store.GetEntities<SpatialTimeSeries>().Single(s => s.Name == name).Source;

    private static void RunAndAssertTheFourSeries(EntityStore store, MeteoBlueConnector connector)
    {
        store.Load();
        Run(store, connector);

        // Parsed as UTC, because the JSON metadata gives a utc_timeoffset of 0.
        DateTime[] times = Times.Select(t => DateTime.SpecifyKind(DateTime.Parse(t, CultureInfo.InvariantCulture), DateTimeKind.Utc)).ToArray();
        MeteoBlueSource temperatureB = Source(store, "B - temperature"), precipitationB = Source(store, "B - precipitation");
        Assert.Equal(times, temperatureB.Samples.Select(s => s.Time));
        // Model B's run is the second modelrun_utc entry, 06:00, and becomes its reference time.
        Assert.Equal(new DateTime(2026, 12, 14, 6, 0, 0, DateTimeKind.Utc), temperatureB.ForecastReferenceTime);
        // Model B (m = 1), column 1, row 0, step 2: 100 + 10 + 0 + 0.2 = 110.2.
        Assert.Equal(100 + 10 + 0 + 0.2, temperatureB.Samples[2].Value[1, 0].Value, 10);
        // Model B, column 0, row 1, step 1: 100 + 0 + 1 + 0.1 = 101.1.
        Assert.Equal(100 + 0 + 1 + 0.1, temperatureB.Samples[1].Value[0, 1].Value, 10);
        Assert.Equal(2.0, Source(store, "A - precipitation").Samples[1].Value[1, 1]);
        // B's precipitation is null at the last step, so that step gives no sample.
        Assert.Equal(2, precipitationB.Samples.Count);
        Assert.Equal(3, Source(store, "A - temperature").Samples.Count);
        Assert.Equal(ConnectorStatus.Success, connector.Status);
    }

    [Fact]
    public void Saving_the_entity_creates_one_series_per_model_and_standard_parameter_once()
    {
        var (store, connector, entity) = Configure(new MeteoBlueConnectorFileProvider());

        // Updating the already-added entity must not create a second set, so four series remain,
        // not eight.
        store.Repository.Update(entity);

        var series = store.GetEntities<SpatialTimeSeries>().ToList();
        // Wind gets no series because its quantity is not a StandardQuantity.
        Assert.Equal(["A - precipitation", "A - temperature", "B - precipitation", "B - temperature"], series.Select(s => s.Name).Order());
        Assert.All(series, s => Assert.Same(connector, ((MeteoBlueSource)s.Source).DataConnector));
        Assert.All(series, s => Assert.Same(entity.Grid, s.SpatialGrid));
    }

    [Fact]
    public void The_file_provider_hands_the_files_of_each_cell_to_the_parser()
    {
        using var folder = new TempFolder();
        // Date: the 14 digits read with yyyyMMddHHmmss. Location: the digits and dots after an
        // underscore up to ".json".
        var provider = new MeteoBlueConnectorFileProvider { FilePath = folder.Path, FileNamePattern = "*.json", DateRegex = @"\d{14}", DatePattern = "yyyyMMddHHmmss", LocationRegex = @"(?<=_)[\d.]+_[\d.]+(?=\.json)" };
        var (store, connector, entity) = Configure(provider);
        entity.Grid.Cells.ToList().ForEach(c => folder.File(FileName(c), Json(c)));
        // A file with an older stamp and content that is not JSON; the run still succeeds, so it
        // is never parsed.
        folder.File($"{Stamp(DateTime.UtcNow.AddHours(-2))}_45.25_2.25.json", "old files are not read");

        RunAndAssertTheFourSeries(store, connector);
    }

    [Fact]
    public void The_FTP_provider_downloads_the_files_of_each_cell()
    {
        using var folder = new TempFolder();
        var (store, connector, entity) = Configure(new MeteoBlueConnectorFTPFileProvider());
        entity.Grid.Cells.ToList().ForEach(c => folder.File(FileName(c), Json(c)));
        // Serves the folder over FTP, and the provider is then pointed at the server's Url with
        // its credentials.
        using var server = new FtpServer(folder.Path);
        var provider = (MeteoBlueConnectorFTPFileProvider)connector.Provider;
        (provider.FilePath, provider.Username, provider.Password, provider.FileNamePattern) = (server.Url, "user", "pass", "2*.json");
        (provider.DateRegex, provider.DatePattern, provider.LocationRegex) = (@"\d{14}", "yyyyMMddHHmmss", @"(?<=_)[\d.]+_[\d.]+(?=\.json)");

        RunAndAssertTheFourSeries(store, connector);
    }

    [Fact]
    public void The_web_service_provider_asks_for_each_cell_and_empties_its_folder()
    {
        using var folder = new TempFolder();
        var (store, connector, entity) = Configure(new MeteoBlueConnectorWebServiceProvider());
        // Binding port 0 gets a free port from the system; the port is released right away so
        // HttpListener can take it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        var asked = new List<string>();
        // Answers each request with the JSON of the cell whose latitude and longitude form the
        // path, and records the path and query.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var request = await listener.GetContextAsync();
                asked.Add(request.Request.Url.PathAndQuery);
                var cell = entity.Grid.Cells.Single(c => request.Request.Url.AbsolutePath == $"/{Invariant(c.Center.Latitude)}/{Invariant(c.Center.Longitude)}");
                using var writer = new StreamWriter(request.Response.OutputStream);
                writer.Write(Json(cell));
            }
        });
        // The template puts latitude, longitude and key into {0}, {1} and {2}, which is the path
        // shape the listener expects.
        var provider = (MeteoBlueConnectorWebServiceProvider)connector.Provider;
        (provider.URL, provider.ApiKey, provider.LocalFileFolder) = (prefix + "{0}/{1}?key={2}", "secret", folder.Path);

        RunAndAssertTheFourSeries(store, connector);

        // One request per cell of the 2 by 2 grid, each carrying the key.
        Assert.Equal(4, asked.Count);
        Assert.All(asked, a => Assert.EndsWith("?key=secret", a));
        // Downloaded answers are removed from LocalFileFolder once parsed.
        Assert.Empty(Directory.GetFiles(folder.Path));
    }

    [Fact]
    public void The_parser_keeps_flat_arrays_without_model_leaves_out_other_models_and_skips_nulls()
    {
        using var folder = new TempFolder();
        // Two columns and one row, so Cells[1] is column 1, row 0 and its values land at [1, 0].
        var grid = new RectangularRegularySpacedSpatialGrid(new Location(45, 2), 0.5, 2, 1);
        // Only model A and the parameters precipitation and flat are asked for.
        var parser = new MeteoBlueFileParser(grid, ["A"], ["precipitation", "flat"]);
        parser.InitializeParse();

        // The extra "flat" array is added to the multimodel data without a model dimension, with a
        // null in its middle step.
        parser.ProcessCell(folder.File("cell.json", Json(grid.Cells[1], "[7,null,9]")), grid.Cells[1]);

        MeteoBlueMultiModel result = parser.GetParseResult();
        // A flat array is stored under the empty model name, and its null step is skipped, leaving
        // 7 and 9.
        var flat = result.GetModelData(string.Empty).GetParameterData("flat");
        Assert.Equal([7.0, 9.0], flat.TimeSteps.Select(t => flat.GetSpatialData(t)[1, 0].Value));
        Assert.Null(result.GetModelData("B"));
        Assert.Null(result.GetModelData("A").GetParameterData("temperature"));
        Assert.Equal(3.0, result.GetModelData("A").GetParameterData("precipitation").GetSpatialData(DateTime.Parse(Times[2], CultureInfo.InvariantCulture))[1, 0]);
        // Cell [0, 0] was never processed, so it stays null.
        Assert.Null(result.GetModelData("A").GetParameterData("precipitation").GetSpatialData(DateTime.Parse(Times[2], CultureInfo.InvariantCulture))[0, 0]);
    }

    [Fact]
    public void A_source_whose_series_is_on_another_grid_than_its_connector_is_reported()
    {
        var (store, connector, entity) = Configure(new MeteoBlueConnectorFileProvider());
        // As configured, the series and the connector share one grid, giving no BadConfiguration.
        Assert.DoesNotContain(store.Validate(), e => e.Type == ObjectValidationErrorType.BadConfiguration);

        connector.Grid = new RectangularRegularySpacedSpatialGrid(new Location(0, 0), 1, 2, 2);

        // After the connector moves to another grid, each of the four series is reported.
        Assert.Equal(4, store.Validate().Count(e => e.Type == ObjectValidationErrorType.BadConfiguration));
    }
}
