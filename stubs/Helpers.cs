// Stand-in for the data platform (not the platform itself): its date, string, validation, zip,
// trace and enumerable helpers.
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.IO.Enumeration;

namespace FendaVia.Em2s
{
    public static class DateTimeHelper
    {
        public static DateTime UtcNowInSeconds => TruncateToSeconds(DateTime.UtcNow);

        public static DateTime UtcMinValue => DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        public static DateTime UtcMaxValueInSeconds => TruncateToSeconds(DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));

        public static string ToStringIso8601Format(DateTime value) => value.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);

        private static DateTime TruncateToSeconds(DateTime value) => new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
    }

    public static class DateTimeExtensions
    {
        public static DateTime RoundToSeconds(this DateTime value)
        {
            long seconds = (value.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond;
            return new DateTime(seconds * TimeSpan.TicksPerSecond, value.Kind);
        }
    }

    public static class StringHelper
    {
        public static string FormatCurrentCulture(this string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);

        public static string FormatCurrentUICulture(string format, params object[] args) => string.Format(CultureInfo.CurrentUICulture, format, args);

        public static string FormatInvariantCulture(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public static class ValidationHelper
    {
        public static void IsNotNull(object value)
        {
            ArgumentNullException.ThrowIfNull(value);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items) => items.ForEach(collection.Add);
    }

    public static class TraceSourceExtensions
    {
        public static TraceSource Create(this string name) => new TraceSource(name);

        public static void TraceVerbose(this TraceSource source, string format, params object[] args) => source.TraceEvent(TraceEventType.Verbose, 0, format, args);

        public static void TraceWarning(this TraceSource source, string format, params object[] args) => source.TraceEvent(TraceEventType.Warning, 0, format, args);

        public static void TraceError(this TraceSource source, string format, params object[] args) => source.TraceEvent(TraceEventType.Error, 0, format, args);

        public static void TraceException(this TraceSource source, Exception exception, string message = null) =>
            source.TraceEvent(TraceEventType.Error, 0, message == null ? exception.ToString() : message + Environment.NewLine + exception);
    }

    public static class ZipHelper
    {
        /// <summary>Extracts the entries whose name matches the wildcard filter; returns their full paths.</summary>
        public static string[] UnZipFile(string zipFileName, string outputDirectory, string filter, bool overwrite)
        {
            var paths = new List<string>();
            using ZipArchive archive = ZipFile.OpenRead(zipFileName);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                if (entry.Name.Length == 0 || (!string.IsNullOrEmpty(filter) && !FileSystemName.MatchesSimpleExpression(filter, entry.Name)))
                {
                    continue;
                }

                string path = Path.GetFullPath(Path.Combine(outputDirectory, entry.FullName));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, overwrite);
                paths.Add(path);
            }

            return paths.ToArray();
        }

        /// <summary>Extracts the archive <paramref name="zipFileName"/> of <paramref name="directory"/> into the
        /// working directory; returns the entry names.</summary>
        public static string[] UnZipFile(string zipFileName, string directory)
        {
            string zipPath = Path.Combine(directory, zipFileName);
            ZipFile.ExtractToDirectory(zipPath, Directory.GetCurrentDirectory(), true);
            using ZipArchive archive = ZipFile.OpenRead(zipPath);
            return archive.Entries.Where(e => e.Name.Length > 0).Select(e => e.FullName).ToArray();
        }
    }
}
