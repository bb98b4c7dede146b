using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;

namespace Radcast.Tests;

/// <summary>A folder of its own under the temp path, deleted at the end of the test; its name has
/// no digits, as the readers look for stamps in whole paths.</summary>
public sealed class TempFolder : IDisposable
{
    public TempFolder()
    {
        Path = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "radcast-" + string.Concat(Guid.NewGuid().ToString("N").Select(c => (char)('a' + (c % 16)))))).FullName;
    }

    public string Path { get; }

    public string File(string name, string content)
    {
        string path = System.IO.Path.Combine(Path, name);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>A python3-pyftpdlib server on 127.0.0.1 serving a folder, for one test; or the server
/// that a python script given with its port and folder sets up.</summary>
public sealed class FtpServer : IDisposable
{
    private readonly Process process;

    public FtpServer(string folder, string script = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("/usr/bin/python3", script == null ? ["-m", "pyftpdlib", "-i", "127.0.0.1", "-p", $"{port}", "-d", folder, "-u", "user", "-P", "pass"] : ["-c", script, $"{port}", folder]);
        start.RedirectStandardError = start.RedirectStandardOutput = true;
        process = Process.Start(start);
        Url = $"ftp://127.0.0.1:{port}/";
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException("the FTP server did not start");
    }

    public string Url { get; }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

public static class Platform
{
    public static string Stamp(DateTime time, string format = "yyyyMMddHHmmss") => time.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Now, to the minute, so that stamps without seconds stay exact.</summary>
    public static DateTime Minute(int minutesFromNow)
    {
        DateTime now = DateTimeHelper.UtcNowInSeconds.AddMinutes(minutesFromNow);
        return now.AddSeconds(-now.Second);
    }

    public static TaskExecutionContext Run(EntityStore store, ITask task)
    {
        var context = new TaskExecutionContext(store, "test");
        task.Execute(context);
        return context;
    }
}
