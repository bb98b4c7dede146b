using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Represents a Meteoblue File provider which reads from FTP Path
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    public class MeteoBlueConnectorFTPFileProvider : MeteoBlueConnectorFileProvider
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use SSL].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use SSL]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "SSL")]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use proxy].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use proxy]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Proxy")]
        public bool UseProxy { get; set; }

        /// <summary>
        /// The files downloaded since the directory was last emptied.
        /// </summary>
        private List<string> downloads;

        /// <summary>
        /// Downloads the files kept for the location into the platform's temp directory and
        /// returns their paths.
        /// </summary>
        public override List<string> GetFiles(DateTime forecastTime, Location location)
        {
            var paths = new List<string>();
            foreach (var fileName in base.GetFiles(forecastTime, location))
            {
                var path = Path.Combine(InfluxEnvironment.TempDirectory, fileName);
                using (var resp = (FtpWebResponse)CreateFtpRequest(FilePath.TrimEnd('/') + "/" + fileName, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var respStream = resp.GetResponseStream())
                using (var file = File.Create(path))
                {
                    respStream.CopyTo(file);
                }

                paths.Add(path);
                (downloads ??= new List<string>()).Add(path);
            }

            return paths;
        }

        /// <summary>
        /// Deletes the files downloaded since the last call.
        /// </summary>
        public override bool EmptyDirectory()
        {
            downloads?.ForEach(File.Delete);
            downloads?.Clear();
            return true;
        }

        /// <summary>
        /// Gets the list of files.
        /// </summary>
        protected override List<string> GetListOfFiles()
        {
            // FTP listing replaces the local folder listing, and FilePath is used as the FTP url.
            return GetFilteredFiles(FileNamePattern).ToList();
        }

        /// <summary>
        /// Determines whether the specified file name is valid.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        internal bool IsValid(string fileName)
        {
            // An empty regex accepts every file name.
            var result = true; //if regex is empty or null then return all files
            var regex = DateRegex;
            if (!string.IsNullOrEmpty(regex))
            {
                result &= Regex.IsMatch(fileName, regex);
            }
            return result;
        }

        /// <summary>
        /// Creates the FTP request.
        /// </summary>
        /// <param name="method">The method.</param>
        internal FtpWebRequest CreateFtpRequest(string method)
        {
            return CreateFtpRequest(FilePath, method);
        }

        /// <summary>
        /// Creates a FTP Request.
        /// </summary>
        /// <param name="url">The FTP url.</param>
        /// <param name="method">The method.</param>
        private FtpWebRequest CreateFtpRequest(string url, string method)
        {
            // The cast fails if the url is not an ftp url.
            var request = (FtpWebRequest)WebRequest.Create(url);
            request.Credentials = new NetworkCredential(Username, Password);
            request.EnableSsl = UseSsl;
            // Passive mode, binary transfer and no kept-alive connection are fixed for every
            // request; only SSL and the proxy can be configured.
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            //setup internet proxy if any
            if (UseProxy)
            {
                // The proxy is applied only when this provider and the global internet proxy
                // configuration both turn it on.
                var proxy = InternetProxyConfiguration.GetConfiguration();
                if (proxy.UseProxy)
                {
                    request.Proxy = proxy.WebProxy;
                }
            }
            request.Method = method;

            return request;
        }

        /// <summary>
        /// It's returns the filtered FTP Files.
        /// </summary>
        /// <param name="extension">File extension.</param>
        private IEnumerable<string> GetFilteredFiles(string extension)
        {
            IEnumerable<string> fileNames;

            using (var resp = (FtpWebResponse)CreateFtpRequest("NLST").GetResponse())
            {
                using (var respStream = resp.GetResponseStream())
                {
                    using (var sr = new StreamReader(respStream, Encoding.ASCII))
                    {
                        // NLST returns one name per line. Splitting on CRLF only means a server
                        // that ends lines with LF alone returns a single combined entry.
                        var files = sr.ReadToEnd().Split(pattern, StringSplitOptions.RemoveEmptyEntries);
                        // Each "*" of the pattern stands for any run of characters, and the pattern
                        // is searched for in the name without regard to case. For example,
                        // "meteoblue_*.json" keeps "meteoblue_45.2_2.7.json".
                        var ext = Regex.Escape(extension).Replace(@"\*", ".*"); //sandbox_1669936023*.json
                        // The Where is lazy, but it runs over an array that is already fully read,
                        // so it is safe to enumerate after the response is disposed.
                        fileNames = files.Where(f => Regex.IsMatch(f, ext, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                    }
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Represents a pattern for the file
        /// </summary>
        private readonly string[] pattern = { "\r\n" };
    }
}
