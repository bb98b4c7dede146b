/*
 * Tests the Calamar connector on semicolon-separated nowcast files and on zips of ASCII grids,
 * along with the readers' checks on malformed input. Nowcast and Entry write the inputs, and
 * Configure puts a source, its connector and a SpatialTimeSeries into a new EntityStore.
 * Platform.Run executes the connector and returns the context, whose dispatcher records the
 * computes that were requested.
 */
using System.IO.Compression;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Radcast;
using FendaVia.Influx.Radcast.Calamar;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class CalamarTests
{
    /// <summary>
    /// The connector is set through reflection, so one helper serves both CalamarSource and
    /// CalamarZipSource. For a type without a public DataConnector property, GetProperty returns
    /// null and the SetValue call throws.
    /// </summary>
    private static (EntityStore, CalamarConnector, T) Configure<T>(T source) where T : FendaVia.Em2s.TimeSeries.TimeSeriesDataConnectorSource<SpatialField>
    {
        var store = new EntityStore();
        var connector = new CalamarConnector { Name = "calamar" };
        typeof(T).GetProperty("DataConnector").SetValue(source, connector);
        store.Repository.Add(connector);
        store.Repository.Add(new SpatialTimeSeries { Name = "rain", Source = source });
        return (store, connector, source);
    }

    /// <summary>
    /// Writes one block of 3 columns and 2 rows per step, each holding step + 10 * column + row;
    /// for example, step 5, column 2, row 1 gives 26.
    /// </summary>
    private static string Nowcast(DateTime time, params int[] steps)
    {
        var text = new StringBuilder($"HORODATE;{Stamp(time, "yyyyMMddHHmm")}\nECHEANCE;COLONNE;LIGNE;INTENSITE\n");
        foreach (int step in steps)
        {
            for (int column = 0; column < 3; column++)
            {
                for (int row = 0; row < 2; row++)
                {
                    text.Append($"{step};{column};{row};{step + (column * 10) + row}\n");
                }
            }
        }

        return text.ToString();
    }

    [Fact]
    public void Nowcast_files_become_scaled_spatial_samples_from_HORODATE_and_the_offset()
    {
        using var folder = new TempFolder();
        DateTime first = Minute(-30), second = Minute(-15);
        folder.File($"NOWCAST_{Stamp(first, "yyyyMMddHHmm")}.txt", Nowcast(first, 0, 5));
        folder.File($"NOWCAST_{Stamp(second, "yyyyMMddHHmm")}.txt", Nowcast(second, 0, 5));
        var (store, connector, source) = Configure(new CalamarSource { CalamarDirectory = folder.Path, DataScale = 0.5, DataOffset = 1 });

        var context = Run(store, connector);

        // Each sample is expected at HORODATE minus five minutes plus its step in minutes, with
        // values taken as value * 0.5 + 1; Samples[1] is the first file's step 5.
        DateTime firstReference = first.AddMinutes(-5), secondReference = second.AddMinutes(-5);
        Assert.Equal([firstReference, firstReference.AddMinutes(5), secondReference, secondReference.AddMinutes(5)], source.Samples.Select(s => s.Time));
        SpatialField field = source.Samples[1].Value;
        // file row 0 is the top row: with 2 rows, row 0 lands at index 1
        Assert.Equal((5 + 20 + 0) * 0.5 + 1, field[2, 1]);
        Assert.Equal((5 + 20 + 1) * 0.5 + 1, field[2, 0]);
        Assert.Equal(secondReference, source.ForecastReferenceTime);
        // One compute is expected per nowcast file, each carrying that file's reference time.
        Assert.Equal([firstReference, secondReference], context.ComputeDispatcherFactory.Dispatched.Select(c => c.ForecastReferenceTime.Value));
        Assert.Equal(ConnectorStatus.Succeeded, connector.Status);
    }

    [Fact]
    public void A_nowcast_without_step_zero_is_deleted_and_ends_the_run_and_old_files_are_skipped()
    {
        using var folder = new TempFolder();
        // The old file is expected to be skipped because of its age, and the incomplete file,
        // which lacks step 0, lies in time between it and the later file.
        DateTime old = Minute(-200), incomplete = Minute(-30), later = Minute(-15);
        folder.File($"A_{Stamp(old, "yyyyMMddHHmm")}.txt", Nowcast(old, 0));
        string incompleteFile = folder.File($"B_{Stamp(incomplete, "yyyyMMddHHmm")}.txt", Nowcast(incomplete, 5, 10));
        folder.File($"C_{Stamp(later, "yyyyMMddHHmm")}.txt", Nowcast(later, 0));
        var (store, connector, source) = Configure(new CalamarSource { CalamarDirectory = folder.Path });

        Run(store, connector);

        // The run stops at the incomplete file and deletes it, so the later file gives no samples,
        // and both it and the old file stay in the folder.
        Assert.Empty(source.Samples);
        Assert.False(File.Exists(incompleteFile));
        Assert.Equal(2, Directory.GetFiles(folder.Path).Length);
    }

    [Fact]
    public void Zipped_grids_become_samples_at_their_name_stamp()
    {
        using var folder = new TempFolder();
        string previous = Directory.GetCurrentDirectory();
        // The current directory belongs to the whole process, so it is moved into the temp folder
        // only for this test and restored in finally, even when an assertion fails.
        Directory.SetCurrentDirectory(folder.Path);
        try
        {
            DateTime first = Minute(-20), second = Minute(-10);
            string data = Directory.CreateDirectory(Path.Combine(folder.Path, "data")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(data, "radar.zip"), ZipArchiveMode.Create))
            {
                Entry(zip, $"GRID_Z0_{Stamp(first, "yyyyMMddHHmm")}.txt", 1);
                Entry(zip, $"GRID_Z0_{Stamp(second, "yyyyMMddHHmm")}.txt", 2);
                Entry(zip, $"OTHER_{Stamp(second, "yyyyMMddHHmm")}.txt", 3);
            }

            // GridName selects the two GRID_Z0 entries, so the OTHER entry adds no sample.
            var (store, connector, source) = Configure(new CalamarZipSource { CalamarDirectory = data, GridName = "GRID_Z0" });

            var context = Run(store, connector);

            Assert.Equal([first, second], source.Samples.Select(s => s.Time));
            // the first line of values is the top row; values are read x 0.1
            Assert.Equal(0.2, source.Samples[1].Value[0, 29]);
            Assert.Equal(7.0, source.Samples[1].Value[39, 0].Value, 6);
            // Observations carry the maximum reference time, and both grids go into a single
            // Observed compute that spans from the first stamp to the second.
            Assert.Equal(DateTimeHelper.UtcMaxValueInSeconds, source.ForecastReferenceTime);
            var compute = Assert.Single(context.ComputeDispatcherFactory.Dispatched);
            Assert.Equal(("Observed", first, second), (compute.Kind, compute.Start, compute.End));
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
    }

    /// <summary>A 40 x 30 grid, stored so that the archive passes the 8000 bytes rule; the cell of
    /// column c on line r holds value + c + r.</summary>
    private static void Entry(ZipArchive zip, string name, int value)
    {
        using var writer = new StreamWriter(zip.CreateEntry(name, CompressionLevel.NoCompression).Open());
        writer.Write("ncols 40\nnrows 30\nxllcorner 0.5\nyllcorner 1.5\ncellsize 1\n");
        for (int row = 0; row < 30; row++)
        {
            writer.Write(string.Join(" ", Enumerable.Range(0, 40).Select(c => value + c + row)) + "\n");
        }
    }

    /// <summary>
    /// The cases are a misspelled HORODATE key, the COLONNE and LIGNE headers swapped, and a data
    /// row with five fields instead of four.
    /// </summary>
    [Theory]
    [InlineData("HORODATX;202501010000\nECHEANCE;COLONNE;LIGNE;INTENSITE\n0;0;0;1")]
    [InlineData("HORODATE;202501010000\nECHEANCE;LIGNE;COLONNE;INTENSITE\n0;0;0;1")]
    [InlineData("HORODATE;202501010000\nECHEANCE;COLONNE;LIGNE;INTENSITE\n0;0;0;1;2")]
    public void The_nowcast_reader_rejects_a_wrong_header_or_row(string content)
    {
        using var folder = new TempFolder();
        Assert.Throws<InvalidDataException>(() => CalamarFlatFileForecastReader.ReadGrid(folder.File("n.txt", content)));
    }

    /// <summary>
    /// The header declares 2 x 2; the cases give a short second row and a missing row, and each is
    /// expected to raise RankException.
    /// </summary>
    [Theory]
    [InlineData("1 2\n3\n")]
    [InlineData("1 2\n")]
    public void The_grid_reader_rejects_a_wrong_column_or_row_count(string values)
    {
        using var folder = new TempFolder();
        string path = folder.File("g.txt", "ncols 2\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 1\n" + values);
        Assert.Throws<RankException>(() => CalamarGridReader.ReadFile(path));
    }
}
