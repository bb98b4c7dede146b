/*
 * Reads one downloaded ETP text file into an EtpFile and imports the rows for one source's
 * location. ReadContent takes the file timestamp from a 14-digit run in the path. It then parses
 * each semicolon-separated line as longitude, latitude, yyyyMMdd date and value, turning
 * degree-minute-second coordinates into decimal degrees through StringToCoordinate. ProcessFile
 * keeps only the rows at the source's LocationFilter, turns them into measured samples and saves
 * them under the file timestamp. Any read or parse failure is traced with the file name and
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Radcast.MeteoFrance.ETP
{
    /// <summary>
    /// Provide facilities to read and import ETP files.
    /// </summary>
    public class EtpFileReader
    {
        private static readonly TraceSource TraceSource = Consts.Create();

        /// <summary>
        /// Processes the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="source">The source.</param>
        /// <returns>EtpFile.</returns>
        /// <exception cref="System.IO.IOException"></exception>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        public static EtpFile ProcessFile( string fileName, EtpSource source )
        {
            try
            {
                var etpFile = EtpFileReader.ReadContent( fileName );
                var samples = new System.Collections.Generic.List<DataSample<double>>();
                // Coordinates are compared as exact doubles, so the filter must hold the very
                // values StringToCoordinate produces, for example 2.341666… for 2°20'30.
                var datas = etpFile.Datas.Where( e =>
                    e.Location.Latitude == source.LocationFilter.Latitude && e.Location.Longitude == source.LocationFilter.Longitude );

                // A file with no row for the location saves nothing but is still returned, so the
                // caller counts it as processed.
                if( datas.Count() > 0 )
                {
                    foreach( var dt in datas)
                    {
                        samples.Add( InfluxDataSampleHelper.CreateRaw( dt.Date, dt.Value, true, FendaVia.Em2s.TimeSeries.DataSampleQuality.Measured ) );
                    }

                    // Samples are stored against the timestamp taken from the file name, not the
                    // time of processing.
                    source.SaveDataSamples( samples, etpFile.RetrievalDate );
                }

                return etpFile;
            }
            catch
            {
                TraceSource.TraceError( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.ProcessingError, fileName );
                throw;
            }
        }

        /// <summary>
        /// Read the ETP file
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="IOException"></exception>
        public static EtpFile ReadContent( string fileName )
        {
            // When the path holds no parsable timestamp, the file is never opened and this empty
            // EtpFile stamped with the current time is returned.
            EtpFile data = new EtpFile( DateTimeHelper.UtcNowInSeconds );
            // The match runs over the whole path, so the first run of 14 digits anywhere in it is
            // read as yyyyMMddHHmmss in UTC.
            string pattern = "(\\d{14})";
            Match match = Regex.Match( fileName, pattern );
            var time = DateTimeHelper.UtcMinValue;
            if( DateTime.TryParseExact( match.Value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time ) )
            {
                data = new EtpFile( time );
                TraceSource.TraceInformation( FendaVia.Influx.Radcast.MeteoFrance.ETP.Resources.EtpResources.ProcessingFile, fileName );
                using( var reader = new StreamReader( fileName, Encoding.ASCII ) )
                {
                    while( !reader.EndOfStream )
                    {
                        var line = reader.ReadLine();
                        // The header line is skipped, so a file holding only the header has no
                        // data.
                        if( line.StartsWith( "LONGITUDE", StringComparison.InvariantCultureIgnoreCase ) )
                        {
                            continue;
                        }

                        // Reading as ASCII turns each non-ASCII byte, such as a degree sign, into
                        // '?', so the sign is put back for the pattern in StringToCoordinate.
                        line = line.Replace( '?', '°' );
                        // A line with fewer than four fields, an empty line included, makes the
                        // indexing below throw, which aborts the whole file.
                        var cols = line.Split( ';' );
                        var eData = new EtpData();
                        eData.Date = DateTime.ParseExact( cols[2], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal );
                        // The value is parsed with the invariant culture, so its decimal separator
                        // must be a dot.
                        eData.Value = Convert.ToDouble( cols[3], CultureInfo.InvariantCulture );
                        var latitude = EtpFileReader.StringToCoordinate( cols[1] );
                        var longitude = EtpFileReader.StringToCoordinate( cols[0] );
                        eData.Location = new Location( latitude, longitude );
                        data.Datas.Add( eData );
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Converts degrees with two-digit minutes and seconds to decimal degrees: 2°20'30 gives
        /// 30/60 = 0.5, then (20 + 0.5)/60 = 0.341667, then 2.341667. A leading sign or hemisphere
        /// letter plays no part, and text that does not match yields 0.0.
        /// </summary>
        private static double StringToCoordinate( string input )
        {
            double coordinates = 0.0;
            Regex r1 = new Regex( "(?<degrees>[\\d]+)°(?<minutes>[\\d]{2})'(?<seconds>[\\d]{2})", RegexOptions.CultureInvariant );
            var match = r1.Match( input );
            if( match.Success )
            {
                double sec = Convert.ToDouble( match.Groups[ "seconds" ].Value, CultureInfo.InvariantCulture ) / 60.0;
                double min = ( Convert.ToDouble( match.Groups[ "minutes" ].Value, CultureInfo.InvariantCulture ) + sec ) / 60.0;
                coordinates = Convert.ToDouble( match.Groups[ "degrees" ].Value, CultureInfo.InvariantCulture ) + min;
            }

            return coordinates;
        }
    }
}
