/*
 * Checks the Panthere source, which reads zip archives of ASCII grids named with a stamp. The
 * source is reached through the task that PanthereModule.Starting registers. Configure wires a
 * connector, a spatial series and the module, and the tests run the task from a folder or from an
 * FTP server, checking times, scaled values and where the zip ends up. The FTPProvider tests check
 * that a dropped transfer fails without leaving a partial file and that existing files are
 * overwritten only on request. A theory checks the errors of the grid reader on malformed files.
 */
using System.IO.Compression;
using System.Net;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast;
using FendaVia.Influx.Radcast.FTP;
using FendaVia.Influx.Radcast.Panthere;
using Lordetro.Em2s.Application.BuildingBlocks;
using Xunit;
using static Radcast.Tests.Platform;

namespace Radcast.Tests;

public class PanthereTests
{
    /// <summary>
    /// ASCII grid header: 3 columns, 2 rows, origin (0, 0), cell size 1000, and -1 marking missing
    /// data.
    /// </summary>
    private const string Grid = "ncols 3\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 1000\nnodata_value -1\n";

    /// <summary>
    /// Writes each (name, content) pair as a zip entry and returns the archive path, whose name
    /// carries the stamp.
    /// </summary>
    private static string Zip(string folder, DateTime time, params (string Name, string Content)[] entries)
    {
        string path = Path.Combine(folder, $"PANTHERE_{Stamp(time)}.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, content) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(content);
        }

        return path;
    }

    /// <summary>
    /// The file filter is set only when the caller gave none. Starting must run last so it sees the
    /// configured connector and registers its task.
    /// </summary>
    private static (EntityStore, PanthereSource, ModuleStartingContext) Configure(PanthereSource source)
    {
        var store = new EntityStore();
        var connector = new PanthereConnector { Name = "panthere" };
        connector.InfluxScheduler.Enable = true;
        source.DataConnector = connector;
        source.FileNameFilter ??= "*.zip";
        source.GridNameFilter = "*.asc";
        store.Repository.Add(connector);
        store.Repository.Add(new SpatialTimeSeries { Name = "panthere", Source = source });
        var starting = new ModuleStartingContext(store);
        new PanthereModule().Starting(starting);
        return (store, source, starting);
    }

    [Fact]
    public void The_task_that_Starting_registers_saves_the_grids_of_a_zip_and_exports_it()
    {
        using var folder = new TempFolder();
        using var export = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds.AddMinutes(-30);
        // Entry suffixes 0 and 15 become minute offsets from the reference time.
        Zip(folder.Path, stamp, ("rain_0.asc", Grid + "1 2 3\n4 -1 6\n"), ("rain_15.asc", Grid + "7 8 9\n10 11 12\n"));
        // DataScale 2 doubles every value read.
        var (store, source, starting) = Configure(new PanthereSource { PanthereUrl = folder.Path, PanthereExport = true, PanthereExportFolder = export.Path, DataScale = 2 });

        var (name, task, configuration) = Assert.Single(starting.TaskRegistrationService.Tasks);
        Run(store, task);

        Assert.Equal("panthere", name);
        Assert.False(configuration.AllowConcurrentExecution);
        // The reference time is the zip stamp minus five minutes.
        DateTime reference = stamp.AddMinutes(-5);
        Assert.Equal([reference, reference.AddMinutes(15)], source.Samples.Select(s => s.Time));
        Assert.Equal(reference, source.ForecastReferenceTime);
        // the last line of the grid is row 0
        Assert.Null(source.Samples[0].Value[1, 0]);
        // Row 0 is the last line "4 -1 6": column 0 gives 4 × 2 = 8, and column 1 is -1, so null.
        // The first line is row 1, and its column 2 gives 3 × 2 = 6.
        Assert.Equal(2 * 4, source.Samples[0].Value[0, 0]);
        Assert.Equal(2 * 3, source.Samples[0].Value[2, 1]);
        Assert.Equal([$"PANTHERE_{Stamp(stamp)}.zip"], Directory.GetFiles(export.Path).Select(Path.GetFileName));
        // The zip passes through the temp directory and is removed after being read.
        Assert.Empty(Directory.GetFiles(InfluxEnvironment.TempDirectory, "PANTHERE_*"));
    }

    [Fact]
    public void Over_FTP_the_source_lists_newer_stamps_and_downloads_them()
    {
        using var folder = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds.AddMinutes(-30);
        Zip(folder.Path, stamp, ("rain_5.asc", Grid + "1 2 3\n4 5 6\n"));
        // An archive four hours older and a text file, neither of which may yield samples.
        Zip(folder.Path, stamp.AddHours(-4), ("rain_5.asc", Grid + "1 2 3\n4 5 6\n"));
        folder.File($"NOTES_{Stamp(stamp)}.txt", "not a zip");
        using var server = new FtpServer(folder.Path);
        var (store, source, starting) = Configure(new PanthereSource { PanthereUrl = server.Url, PanthereUsername = "user", PantherePassword = "pass", FileNameFilter = ".zip" });

        var context = Run(store, starting.TaskRegistrationService.Tasks[0].Task);

        var sample = Assert.Single(source.Samples);
        // Entry suffix 5 on a reference of stamp minus 5 minutes brings the sample back to the
        // stamp itself.
        Assert.Equal(stamp.AddMinutes(-5 + 5), sample.Time);
        Assert.Equal(4, sample.Value[0, 0]);
        // The first subtask logs the FTP connection with its url and user.
        Assert.Contains($"Connexion FTP sur :{server.Url}, utilisateur :user", context.Progress.SubTasks[0].Operations);
    }

    /// <summary>An FTP server whose transfers drop after the first block of a file.</summary>
    private const string DroppingServer = """
        import sys
        from pyftpdlib.authorizers import DummyAuthorizer
        from pyftpdlib.filesystems import AbstractedFS
        from pyftpdlib.handlers import FTPHandler
        from pyftpdlib.servers import FTPServer

        class Dropped:
            def __init__(self, file):
                self.file, self.name, self.closed = file, file.name, False
            def read(self, size):
                if self.file.tell() > 0:
                    raise OSError('connection dropped')
                return self.file.read(size)
            def close(self):
                self.file.close()
                self.closed = True

        class FileSystem(AbstractedFS):
            def open(self, filename, mode):
                return Dropped(super().open(filename, mode))

        authorizer = DummyAuthorizer()
        authorizer.add_user('user', 'pass', sys.argv[2])
        FTPHandler.authorizer, FTPHandler.abstracted_fs, FTPHandler.use_sendfile = authorizer, FileSystem, False
        FTPServer(('127.0.0.1', int(sys.argv[1])), FTPHandler).serve_forever()
        """;

    [Fact]
    public void An_FTP_download_that_drops_partway_fails_and_leaves_no_truncated_file()
    {
        using var folder = new TempFolder();
        using var output = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds;
        string name = $"DATA_{Stamp(stamp)}.txt";
        // 200,000 bytes, so the transfer needs more than the one block the server lets through.
        folder.File(name, new string('x', 200_000));
        // Runs the script above, whose reads fail once a file is past its first block.
        using var server = new FtpServer(folder.Path, DroppingServer);
        var provider = new FTPProvider();
        var ftp = new FTPContext("user", "pass", server.Url, false, new TaskExecutionContext(new EntityStore(), "ftp"), new TaskProgress("ftp"), false);
        var files = provider.GetFiles(ftp, stamp.AddMinutes(-1), ".txt");

        // The dropped transfer surfaces as a WebException, and no truncated file is left in the
        // output folder.
        Assert.Throws<WebException>(() => provider.DownloadFilesTo(ftp, files, output.Path, false));
        Assert.Empty(Directory.GetFiles(output.Path));
    }

    [Fact]
    public void An_FTP_download_keeps_a_file_already_present_unless_overwriting_is_asked()
    {
        using var folder = new TempFolder();
        using var output = new TempFolder();
        DateTime stamp = DateTimeHelper.UtcNowInSeconds;
        string name = $"DATA_{Stamp(stamp)}.txt";
        folder.File(name, "remote");
        string local = output.File(name, "local");
        using var server = new FtpServer(folder.Path);
        var provider = new FTPProvider();
        var ftp = new FTPContext("user", "pass", server.Url, false, new TaskExecutionContext(new EntityStore(), "ftp"), new TaskProgress("ftp"), false);
        // Lists only the .txt files stamped after one minute before the stamp.
        var files = provider.GetFiles(ftp, stamp.AddMinutes(-1), ".txt");

        Assert.Equal([name], files.Select(f => f.Name));
        // Without overwrite, an existing local file is kept, and the returned list of written
        // paths is empty.
        Assert.Empty(provider.DownloadFilesTo(ftp, files, output.Path, false));
        Assert.Equal("local", File.ReadAllText(local));
        ftp.Url = server.Url;
        // With overwrite, the local path is returned and its content replaced by the remote one.
        Assert.Equal([local], provider.DownloadFilesTo(ftp, files, output.Path, true));
        Assert.Equal("remote", File.ReadAllText(local));
    }

    /// <summary>
    /// Cases: a header with "rows" instead of "nrows", three data lines for nrows 2, a row of two
    /// values for ncols 3, and a name without the numeric suffix.
    /// </summary>
    [Theory]
    [InlineData("rain_5.asc", "ncols 3\nrows 2\n", typeof(InvalidDataException))]
    [InlineData("rain_5.asc", Grid + "1 2 3\n4 5 6\n7 8 9\n", typeof(InvalidDataException))]
    [InlineData("rain_5.asc", Grid + "1 2 3\n4 5\n", typeof(InvalidDataException))]
    [InlineData("rain.asc", Grid + "1 2 3\n4 5 6\n", typeof(NotSupportedException))]
    public void The_grid_reader_rejects_a_wrong_header_row_count_column_count_or_name(string name, string content, Type exception)
    {
        using var folder = new TempFolder();
        Assert.Throws(exception, () => PanthereFileReader.ProcessSingleGrid(new FileInfo(folder.File(name, content))));
    }
}
