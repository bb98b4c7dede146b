/*
 * Tests how a zip of cumulative text GRIB blocks becomes hourly spatial samples. Configure puts an
 * AromeSource, its connector and a SpatialTimeSeries into a new EntityStore, and Platform.Run
 * executes the connector. Two tests call AromeFileReader.ProcessZip directly, without a store.
 */
using System.IO.Compression;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Radcast.MeteoFrance.Arome;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class AromeTests
{
    /// <summary>A block: the GRIB line with the hour offset as its 14th word, the size, one more line, the values.</summary>
    private static string Block(int hours, params string[] lines) =>
        $"GRIB 1 2 3 4 5 6 7 8 9 10 11 12 {hours} x\n{lines[0].Split(' ').Length} {lines.Length}\nlevel\n" + string.Join("\n", lines) + "\n";

    /// <summary>
    /// The using declarations dispose in reverse order, so the writer flushes into the rain.txt
    /// entry before the archive is closed.
    /// </summary>
    private static string Zip(string folder, string name, string content)
    {
        string path = Path.Combine(folder, name);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        using var writer = new StreamWriter(zip.CreateEntry("rain.txt").Open());
        writer.Write(content);
        return path;
    }

    /// <summary>
    /// The filters match the AROME_*.zip names and the rain.txt entry that Zip writes; setting
    /// Source also makes the series the source's TimeSeries.
    /// </summary>
    private static (EntityStore, AromeConnector, AromeSource) Configure(AromeSource source)
    {
        var store = new EntityStore();
        var connector = new AromeConnector { Name = "arome" };
        source.DataConnector = connector;
        source.FileNameFilter = "*.zip";
        source.GridNameFilter = "*.txt";
        store.Repository.Add(connector);
        store.Repository.Add(new SpatialTimeSeries { Name = "arome", Source = source });
        return (store, connector, source);
    }

    [Fact]
    public void A_zip_of_cumulative_blocks_becomes_hourly_decumulated_samples()
    {
        using var folder = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds.AddMinutes(-30);
        // The samples are expected to be hour-to-hour differences, with negatives set to zero:
        // cell [0,0] goes 1, 2.5, 2.4, giving 1, 1.5 and 0, and cell [1,0] goes 2, 2, 5, giving 2,
        // 0 and 3.
        Zip(folder.Path, $"AROME_{Stamp(stamp)}.zip", Block(1, "1 2", "0 0") + Block(2, "2.5 2", "0.5 0") + Block(3, "2.4 5", "0.5 1"));
        var (store, connector, source) = Configure(new AromeSource { Url = folder.Path });

        Run(store, connector);

        // The reference time is expected one hour before the name stamp, and each sample lies its
        // block's hour offset after it.
        DateTime reference = stamp.AddHours(-1);
        Assert.Equal([reference.AddHours(1), reference.AddHours(2), reference.AddHours(3)], source.Samples.Select(s => s.Time));
        Assert.Equal(reference, source.ForecastReferenceTime);
        // first line of values is row 0
        Assert.Equal([1.0, 1.5, 0.0], source.Samples.Select(s => s.Value[0, 0].Value));
        Assert.Equal([0.0, 0.5, 0.0], source.Samples.Select(s => s.Value[0, 1].Value));
        Assert.Equal([2.0, 0.0, 3.0], source.Samples.Select(s => s.Value[1, 0].Value));
        Assert.Equal(ConnectorStatus.Operating, connector.Status);
        // No AROME_* file may remain in the shared temp directory after the run.
        Assert.Empty(Directory.GetFiles(FendaVia.Influx.InfluxEnvironment.TempDirectory, "AROME_*"));
    }

    [Fact]
    public void The_invert_settings_flip_the_fields()
    {
        using var folder = new TempFolder();
        string zip = Zip(folder.Path, $"AROME_{Stamp(DateTime.UtcNow)}.zip", Block(0, "1 2", "3 4"));
        var source = new AromeSource { GridNameFilter = "*.txt", InvertLeftRight = true, InvertTopBottom = true };

        SpatialField field = new AromeFileReader().ProcessZip(zip, source).Samples[0].Value;

        Assert.Equal([4.0, 3.0, 2.0, 1.0], new[] { field[0, 0], field[1, 0], field[0, 1], field[1, 1] }.Select(v => v.Value));
    }

    [Theory]
    [InlineData("1 2|3 4", "1 2 3|4 5 6")]
    [InlineData("1 2|3 4", "1 2|3")]
    public void The_reader_rejects_a_block_of_another_size_or_a_line_of_the_wrong_width(string first, string second)
    {
        using var folder = new TempFolder();
        // In the first case the second block declares 3 x 2 against the first block's 2 x 2; in
        // the second case it declares 2 x 2 but its last line holds only one value.
        string zip = Zip(folder.Path, $"AROME_{Stamp(DateTime.UtcNow)}.zip", Block(0, first.Split('|')) + Block(1, second.Split('|')));
        Assert.Throws<InvalidDataException>(() => new AromeFileReader().ProcessZip(zip, new AromeSource { GridNameFilter = "*.txt" }));
    }

    [Fact]
    public void A_zip_name_without_a_stamp_gives_no_samples_and_ends_the_run()
    {
        using var folder = new TempFolder();
        Zip(folder.Path, "AROME_LATEST.zip", Block(1, "1 2", "0 0"));
        var (store, connector, source) = Configure(new AromeSource { Url = folder.Path });

        Run(store, connector);

        Assert.Empty(source.Samples);
        Assert.Equal(ConnectorStatus.Operating, connector.Status);
        // Removes any AROME_LATEST.zip left in the shared temp directory, so that it cannot upset
        // the temp check of the first test.
        File.Delete(Path.Combine(FendaVia.Influx.InfluxEnvironment.TempDirectory, "AROME_LATEST.zip"));
    }
}
