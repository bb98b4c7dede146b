using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// MeteoBlueConnectorWebServiceProvider.
    /// </summary>
    /// <seealso cref="Influx.Radcast.MeteoBlueConnectorProvider" />
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    public class MeteoBlueConnectorWebServiceProvider : MeteoBlueConnectorProvider
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "URL")]
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets the API key to access
        /// </summary>
        /// <value>
        /// The API key.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "APIKey")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the local file folder which is used to store the meteoblue api files.
        /// </summary>
        /// <value>
        /// The local file folder.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Folder")]
        public string LocalFileFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a proxy should be used for communicating with the meteoblue API.
        /// </summary>
        /// <value>
        ///   <c>true</c> if a proxy server should be used; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "Proxy")]
        public bool UseProxy { get; set; }

        /// <summary>
        /// Empties the Directory.
        /// </summary>
        public override bool EmptyDirectory()
        {
            if (Directory.Exists(LocalFileFolder))
            {
                // Only files at the top level are deleted; subfolders are left in place.
                Directory.EnumerateFiles(LocalFileFolder).ForEach(d =>
                {
                    File.Delete(d);
                    return;
                });
                return true;
            }
            // A missing folder reports false and is not created.
            return false;
        }

        /// <summary>
        /// Retrieve Meteoblue Json based on the parameters
        /// </summary>
        /// <param name="forecastTime"> Timestamp of the weather forecast</param>
        /// <param name="location">location to retrieve the weather information</param>
        /// <returns>List of File Locations</returns>
        public override List<string> GetFiles(DateTime forecastTime, Location location)
        {
            // URL is a format string: {0} is latitude, {1} is longitude and {2} is the API key,
            // all formatted with the invariant culture.
            var url = StringHelper.FormatInvariantCulture(URL, location.Latitude, location.Longitude, ApiKey);

            var fileList = new List<string>();

            try
            {
                WebRequest req = WebRequest.Create(url);

                //setup internet proxy if any
                if (UseProxy)
                {
                    var proxy = InternetProxyConfiguration.GetConfiguration();
                    if (proxy.UseProxy)
                    {
                        req.Proxy = proxy.WebProxy;
                    }
                }

                WebResponse resp = req.GetResponse();
                using (var stream = resp.GetResponseStream())
                {
                    using (var streamReader = new StreamReader(stream))
                    {
                        var result = streamReader.ReadToEnd();
                        // For example, 2024-03-05 06:00:00 at 41.5, 2.5 gives
                        // "20240305060000_41.5_2.5.json". This fits the file provider's date
                        // pattern yyyyMMddHHmmss and its "_"-separated location.
                        var weather = StringHelper.FormatInvariantCulture("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}_{6}_{7}.json", forecastTime.Year, forecastTime.Month, forecastTime.Day, forecastTime.Hour, forecastTime.Minute, forecastTime.Second, location.Latitude, location.Longitude);
                        var path = Path.Combine(LocalFileFolder, weather);
                        // An existing file for the same time and location is overwritten.
                        File.WriteAllText(path, result);
                        fileList.Add(path);
                        TraceSource.TraceVerbose($"For forecast time:{DateTimeHelper.ToStringIso8601Format(forecastTime)} and location:{location.Latitude}, {location.Longitude}\n file {path} was created");
                    }
                }
                // The response is closed only on success; an exception thrown before this line
                // skips it.
                resp.Close();
            }
            catch (Exception e)
            {
                // Every failure, including the file write, is rethrown as a plain Exception
                // carrying only the message, and the inner exception is dropped.
                throw new Exception(StringHelper.FormatInvariantCulture("There was an error with the web request - {0}", e.Message));
            }

            return fileList;
        }
        private static readonly TraceSource TraceSource = Consts.Create();
    }
}
