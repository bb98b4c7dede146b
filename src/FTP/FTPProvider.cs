/*
 * Lists and fetches files newer than a cutoff time, either from an FTP URL or from a rooted local
 * directory, depending on whether context.Url is a rooted path. GetFiles returns FtpFile entries,
 * and DownloadFilesTo takes those entries and writes them under an output directory, sending one
 * request per file. Both methods report through context.Progress: listing ends at 10, and
 * downloads spread over 10 to 100. DownloadFilesTo rewrites context.Url for each file, so
 * afterwards the context no longer holds the directory URL.
 */
using FendaVia;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast.FTP;
using FendaVia.Influx.Radcast.Panthere.Resources;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.Text;

namespace FendaVia.Influx.Radcast.FTP
{
    internal class FTPProvider : IFTPProvider
    {


        #region IFTPProvider Membres


        /// <summary>
        /// Returns entries whose time is strictly after maxTime. For FTP, the time is parsed from
        /// names or the HTML listing and the listed name is kept. Locally, the time is the UTC last
        /// write time and the full path is kept, which DownloadFilesTo's local branch relies on.
        /// </summary>
        public List<FtpFile> GetFiles(FTPContext context, DateTime maxTime, String extension)
        {
            List<FtpFile> list = new List<FtpFile>();
            // A URL with a scheme is not a rooted path, so it takes this FTP branch; drive or UNC
            // paths take the directory branch.
            if (!Path.IsPathRooted(context.Url))
            {
                if (!Uri.IsWellFormedUriString(context.Url, UriKind.RelativeOrAbsolute))
                {
                    throw new ArgumentNullException(String.Format(FendaVia.Influx.Radcast.Panthere.Resources.PanthereResources.InvalidDirectory, context.Url));
                }
                Uri uri = new Uri(context.Url);


                String connectMessage = String.Format(FTPResourceUI.Connecting, context.Url, context.Credentials.UserName);
                context.Progress.ReportOperation(connectMessage);
                TraceSource.TraceInformation(connectMessage);

                FtpWebRequest request = FTPHelper.CreateFTPRequest(context, WebRequestMethods.Ftp.ListDirectory);
                FtpFile[] files = GetFiles(uri, request, maxTime, extension, context);
                list.AddRange(files);

            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(context.Url);
                // Here extension is a DirectoryInfo.GetFiles search pattern, so wildcards apply,
                // whereas the FTP branch tests it as a substring. Results come oldest first.
                foreach (FileInfo file in di.GetFiles(extension).OrderBy(s => s.LastWriteTimeUtc).ToList())
                {
                    DateTime lastWriteTime = file.LastWriteTimeUtc;
                    if (lastWriteTime > maxTime)
                    {
                        list.Add(new FtpFile(file.FullName, lastWriteTime));
                    }
                }
            }
            String filesFound = String.Format(FTPResourceUI.FilesFound, list.Count, maxTime);
            // Progress 10 closes the listing phase; DownloadFilesTo starts its own values at 10.
            context.Progress.ReportProgress(10, filesFound);
            TraceSource.TraceInformation(filesFound);

            return list;
        }

        /// <summary>
        /// Downloads or copies the given entries into outputDirectory and returns the output paths
        /// actually written, in input order. Skipped entries are absent from the result. An FTP
        /// failure deletes that partial file and rethrows, leaving earlier files in place.
        /// </summary>
        public List<String> DownloadFilesTo(FTPContext context, List<FtpFile> files, String outputDirectory, Boolean overrideExistingFile)
        {
            List<String> list = new List<String>();
            int progressCount = 0;
            if (!Path.IsPathRooted(context.Url))
            {
                if (!Uri.IsWellFormedUriString(context.Url, UriKind.RelativeOrAbsolute))
                {
                    throw new ArgumentNullException(String.Format(FendaVia.Influx.Radcast.Panthere.Resources.PanthereResources.InvalidDirectory, context.Url));
                }

                Uri uri = new Uri(context.Url);
                // Captured before the loop because context.Url is replaced on each pass. Only its
                // trailing slash decides the separator; the prefix itself comes from uri.
                String baseUrl = context.Url;

                foreach (FtpFile file in files)
                {

                    // The token is seen only here, between files; a transfer already started runs
                    // on.
                    context.ExecutionContext.CancellationToken.ThrowIfCancellationRequested();

                    String fileOutputPath = Path.Combine(outputDirectory, file.Name);
                    // Rejects names that resolve outside outputDirectory. For example, with C:\out
                    // the name ..\x.grb resolves to C:\x.grb and is skipped. A rooted name is also
                    // skipped, since Path.Combine returns it unchanged.
                    if (!IsInsideDirectory(outputDirectory, fileOutputPath))
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0, "Ignored file name: {0}", file.Name);
                        continue;
                    }

                    if (File.Exists(fileOutputPath))
                    {
                        if (!overrideExistingFile)
                        {
                            String message = String.Format(FTPResourceUI.ExistingFile, fileOutputPath);
                            context.Progress.ReportOperation(message);
                            TraceSource.TraceInformation(message);
                            continue;
                        }

                        File.Delete(fileOutputPath);
                    }

                    // Build a valid file path from an Url
                    String url = String.Format(baseUrl.EndsWith('/') ? "{0}{1}" : "{0}/{1}", uri, file.Name);

                    var newUrl = new Uri(url);

                    // CreateFTPRequest reads the URL from the context, so the context must point
                    // at this file before the request is built.
                    context.Url = url;
                    String downloadingMessage = String.Format(FTPResourceUI.DownloadingFile, url);
                    // Progress spreads over 10 to 100 by file index. For 4 files the reported
                    // values are 10, 32.5, 55 and 77.5.
                    double progress = 10d + 90d * progressCount++ / files.Count;
                    // progressCount grows only for files that reach this line. With 4 files and
                    // the first one skipped, the other three report 10, 32.5 and 55.
                    context.Progress.ReportProgress(progress, downloadingMessage);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, downloadingMessage);

                    FtpWebRequest request = FTPHelper.CreateFTPRequest(context, WebRequestMethods.Ftp.DownloadFile);
                    try
                    {
                        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                        {
                            long totalBytes = response.ContentLength;
                            int BUFFER_SIZE = 2048;
                            byte[] buffer = new byte[BUFFER_SIZE];
                            using (Stream srcStream = response.GetResponseStream())
                            {
                                using (FileStream fileStream = new FileStream(fileOutputPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                                {
                                    long total = 0;
                                    // Copies in 2048-byte chunks until Read returns 0, writing the
                                    // count actually read each time.
                                    int bytesRead = srcStream.Read(buffer, 0, BUFFER_SIZE);

                                    while (bytesRead > 0)
                                    {
                                        //Il faut ecrire buffer et pas un nouveau buffer sinon cela double la taille du fichier.
                                        fileStream.Write(buffer, 0, bytesRead);
                                        total += bytesRead;
                                        bytesRead = srcStream.Read(buffer, 0, BUFFER_SIZE);
                                    }

                                    // Added only after the whole stream is copied, so a transfer
                                    // that throws is never listed.
                                    list.Add(fileOutputPath);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // A transfer that fails partway leaves no truncated file behind, so a later
                        // run downloads it again instead of keeping it as an existing file.
                        File.Delete(fileOutputPath);
                        throw;
                    }
                }
            }
            else
            {
                // Each Name here is a full local path. Missing files are passed over silently,
                // copies always overwrite regardless of overrideExistingFile, and the cancellation
                // token is not checked.
                foreach (FtpFile file in files)
                {
                    if (File.Exists(file.Name))
                    {
                        FileInfo fileInfo = new FileInfo(file.Name);
                        String fileOutputPath = Path.Combine(outputDirectory, fileInfo.Name);
                        String copyingMessage = String.Format(FTPResourceUI.CopyingFile, file.Name, fileOutputPath);
                        context.Progress.ReportOperation(copyingMessage);
                        TraceSource.TraceInformation(copyingMessage);
                        File.Copy(fileInfo.FullName, fileOutputPath, true);
                        list.Add(fileOutputPath);
                    }
                }
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Sends the prepared listing request and turns the reply into entries newer than maxTime.
        /// An HTML reply is handed to GetFilesHtmlFormat; otherwise each line is a file name
        /// carrying its own timestamp.
        /// </summary>
        internal static FtpFile[] GetFiles(Uri directory, WebRequest request, DateTime maxTime, String extension, FTPContext context)
        {
            IList<FtpFile> list = new List<FtpFile>();

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                context.Progress.ReportOperation(FTPResourceUI.Connected);
                TraceSource.TraceInformation(FTPResourceUI.Connected);
                using (Stream responseStream = response.GetResponseStream())
                {

                    using (StreamReader reader = new StreamReader(responseStream, Encoding.ASCII))
                    {
                        String fileString = reader.ReadToEnd();
                        if (fileString.TrimStart().StartsWith("<!DOCTYPE", ignoreCase: true, CultureInfo.InvariantCulture))
                        {
                            var listFiles = GetFilesHtmlFormat(fileString, maxTime, extension);
                            list.AddRange(listFiles);
                        }
                        else
                        {

                            // The reply is split on CRLF only, and blank entries are dropped. A
                            // line is kept if extension appears anywhere in it, and the kept lines
                            // are sorted by text.
                            foreach (String line in fileString
                                .Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                .Where(e => e.Contains(extension))
                                .OrderBy(e => e))
                            {
                                context.ExecutionContext.CancellationToken.ThrowIfCancellationRequested();

                                String pattern_file = @"(\d{14})";

                                // Takes the first run of 14 digits, or the first 14 of a longer
                                // run. A line without one yields an empty value.
                                Match match_file = Regex.Match(line, pattern_file);
                                DateTime result = DateTime.MinValue;
                                // The stamp must parse exactly. A 14-digit run with month field
                                // 13, or an empty match, makes the line skipped.
                                if (DateTime.TryParseExact(match_file.Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                                {
                                    if (result > maxTime)
                                    {
                                        // The whole line becomes the name that DownloadFilesTo
                                        // appends to the URL and output path.
                                        list.Add(new FtpFile(line, result));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Tries three HTML listing layouts in order, taking a name and a date from each regex
        /// match. A later layout runs only if the previous pattern matched nothing at all, even
        /// when every earlier match was then filtered out by extension or time.
        /// </summary>
        private static List<FtpFile> GetFilesHtmlFormat(String htmlString, DateTime maxTime, String extension)
        {
            List<FtpFile> list = new List<FtpFile>();
            //Essai avec date jj mm yyyy 
            Regex rx = new Regex(@"(?<date>[\S]{3} [\d]{2} [\d]{4} [\d]{2}:[\d]{2}).*?<A.*?>(?<name>.+)</A>");
            // Layout one has a month abbreviation, day, four-digit year and time, followed by a
            // link whose text is the name. Because '.' skips newlines, both must sit on one line.
            var collFile = rx.Matches(htmlString);
            foreach (Match match in collFile)
            {
                DateTime result = DateTime.MinValue;
                String date = match.Groups["date"].Value;
                String src = match.Groups["name"].Value;
                if (!string.IsNullOrWhiteSpace(src) && src.Contains(extension) && DateTime.TryParseExact(date, "MMM dd yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) && result > maxTime)
                {
                    FtpFile file = new FtpFile(src, result);

                    list.Add(file);
                }

            }

            if (collFile.Count == 0)
            {
                // Layout two takes the name from the href attribute and a yearless date after the
                // anchors. It allows one or two spaces or tabs and a one- or two-digit day.
                Regex rx2 = new Regex(@"<a href=""(?<name>.+)"">.*?></a>.*?</a>.*?(?<date>[\S]{3}[ \t]{1,2}[\d]{1,2} [\d]{2}:[\d]{2})");
                collFile = rx2.Matches(htmlString);
                foreach (Match match in collFile)
                {
                    DateTime result = DateTime.MinValue;
                    String date = match.Groups["date"].Value;
                    String src = match.Groups["name"].Value;
                    if (!string.IsNullOrWhiteSpace(src) && src.Contains(extension))
                    {
                        // With no year in the format, the parser supplies the current year. A
                        // two-digit day after one space parses here; a single-digit day after two
                        // spaces fails and falls through to the next format.
                        if (DateTime.TryParseExact(date, "MMM dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                        {
                            if (result > maxTime)
                            {
                                FtpFile file = new FtpFile(src, result);

                                list.Add(file);
                            }
                        }
                        else if (DateTime.TryParseExact(date, "MMM  d HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                        {
                            if (result > maxTime)
                            {
                                FtpFile file = new FtpFile(src, result);

                                list.Add(file);
                            }
                        }
                    }

                }
            }
            if (collFile.Count == 0)
            {
                // Layout three is a table row: a filename cell with a linked name, then a cell
                // with the yearless date, parsed as in layout two.
                Regex rx3 = new Regex(@"<td class=""filename""><a .*?>(?<name>.+)</a></td><td .*?>(?<date>[\S]{3}[ \t]{1,2}[\d]{1,2} [\d]{2}:[\d]{2})</td>");
                collFile = rx3.Matches(htmlString);
                foreach (Match match in collFile)
                {
                    DateTime result = DateTime.MinValue;
                    String date = match.Groups["date"].Value;
                    String src = match.Groups["name"].Value;
                    if (!string.IsNullOrWhiteSpace(src) && src.Contains(extension))
                    {
                        if (DateTime.TryParseExact(date, "MMM dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                        {
                            if (result > maxTime)
                            {
                                FtpFile file = new FtpFile(src, result);

                                list.Add(file);
                            }
                        }
                        else if (DateTime.TryParseExact(date, "MMM  d HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                        {
                            if (result > maxTime)
                            {
                                FtpFile file = new FtpFile(src, result);

                                list.Add(file);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// True only when path resolves strictly below directory. The base gets a trailing
        /// separator, so C:\outer is not inside C:\out, and the length test rejects the directory
        /// itself. The comparison is ordinal, so case must match.
        /// </summary>
        private static bool IsInsideDirectory(String directory, String path)
        {
            // A null or empty directory means the current working directory.
            String baseFull = Path.GetFullPath(String.IsNullOrEmpty(directory) ? "." : directory);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            String fullPath = Path.GetFullPath(path);
            return fullPath.Length > baseFull.Length && fullPath.StartsWith(baseFull, StringComparison.Ordinal);
        }

        private static readonly TraceSource TraceSource = Consts.Create();
    }
}
