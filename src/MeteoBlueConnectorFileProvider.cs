using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace FendaVia.Influx.Radcast
{
    /// <summary>
    /// Represents a Meteoblue File provider which reads from local file system
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/radcast/1.0.0")]
    public class MeteoBlueConnectorFileProvider : MeteoBlueConnectorProvider
    {
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "FilePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the file name pattern. e.g. meteoblue_*.json
        /// </summary>
        /// <value>
        /// The file name pattern.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "FileNamePattern")]
        public string FileNamePattern { get; set; }

        /// <summary>
        /// Gets or sets the date format regular expression to filter the timestamp from fileName. e.g. \d{4}\d{2}\d{2}\d{2}\d{2}\d{2}
        /// </summary>
        /// <value>
        /// The date format regular expression.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "DateRegex")]
        public string DateRegex { get; set; }

        /// <summary>
        /// Gets or sets the date pattern.  e.g yyyyMMddHHmmss
        /// </summary>
        /// <value>
        /// The date pattern.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "DatePattern")]
        public string DatePattern { get; set; }

        /// <summary>
        /// Gets or sets the location regular expression.  e.g. \w\w.\w+ to catch 41.5_2.5
        /// </summary>
        /// <value>
        /// The location regular expression.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(MeteoBlue.Resources.MeteoBlueResources), "LocationRegex")]
        public string LocationRegex { get; set; }

        /// <inheritdoc />
        public override List<string> GetFiles(DateTime forecastTime, Location location)
        {
            // The list holds the files' paths, as the web service provider's does.
            var locationslist = new List<string>();

            var files = GetListOfFiles();
            // Files stamped up to one hour before the forecast time are still accepted. For
            // example, a forecast at 12:00 accepts files stamped 11:00 or later.
            var timespan = TimeSpan.FromHours(1);

            foreach (var file in files)
            {
                // A name without a date match, or one that fails to parse, gives DateTime.MinValue
                // and is always filtered out by the time check.
                var dt = ExtractFileDate(file, DateRegex, DatePattern);
                var fileLocation = ExtractLocation(file, LocationRegex);
                // Coordinates are compared with exact double equality, so the text in the file
                // name must parse to exactly the location's values.
                if (dt >= forecastTime.Subtract(timespan) && fileLocation != null && fileLocation.Latitude == location.Latitude && fileLocation.Longitude == location.Longitude)
                {
                    locationslist.Add(file);
                }
            }

            return locationslist;
        }

        /// <summary>
        /// Gets the list of files.
        /// </summary>
        protected virtual List<string> GetListOfFiles()
        {
            // A missing folder gives no files rather than throwing an exception.
            if (!Directory.Exists(FilePath)) return new List<string>();
            // The names are sorted, so files with the same location come back in name order.
            return Directory.GetFiles(FilePath, FileNamePattern).OrderBy(f => f).ToList();
        }

        /// <summary>
        /// Extracts the location from the file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="locationPattern">The location pattern.</param>
        protected Location ExtractLocation(string fileName, string locationPattern)
        {
            var reg = Regex.Match(Path.GetFileName(fileName), locationPattern);
            if (reg.Success)
            {
                // The match must hold latitude and longitude separated by "_". A match without "_"
                // or with a value that is not a number gives no location.
                var latlong = reg.Value.Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                // The invariant culture is used so that "41.5" parses the same way on machines
                // that use a decimal comma.
                if (latlong.Length > 1 && double.TryParse(latlong[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var latitude) && double.TryParse(latlong[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var longitude))
                {
                    return new Location(latitude, longitude);
                }
            }
            return null;
        }

        /// <summary>
        /// Extracts the file date from file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="dateRegex">The date regular expression. </param>
        /// <param name="datePattern">The date pattern. E.g: "yyyyMMddHHmmsss" with "_" spaces and "." characters </param>
        protected DateTime ExtractFileDate(string fileName, string dateRegex, string datePattern)
        {
            // Unlike ExtractLocation, this matches against the full path, so a date-like pattern
            // in a folder name could match instead of one in the file name.
            var reg = Regex.Match(fileName, dateRegex);
            var dt = DateTime.MinValue;
            if (reg.Success)
            {
                // The return value is ignored. On failure TryParseExact sets dt to
                // DateTime.MinValue.
                DateTime.TryParseExact(reg.Value, datePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            }
            return dt;
        }
    }
}
