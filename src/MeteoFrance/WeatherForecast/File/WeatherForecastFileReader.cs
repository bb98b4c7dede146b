/*
 * Turns an XML weather forecast file into rainfall samples. ProcessFile takes the retrieval date
 * from the first dateheure element; when one is found, ReadFile produces RR6, RR3 and RR entries
 * for each prev row, keyed by the row's VALIDITE time in UTC. ProcessDatas keeps hourly RR values
 * up to midnight two days after the earliest entry's day. It splits RR3 totals into hourly values
 * up to 18:00 on the third day and RR6 totals beyond that, then returns raw good-quality samples
 * in date order. Any failure is traced with the file name and rethrown.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.WeatherForecast.File
{
    using System;
    using System.Collections.Generic; 
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using FendaVia.Influx.Radcast.MeteoFrance;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.TimeSeries;
    using System.Xml;
    public class WeatherForecastFileReader
    {
        #region Private Fields
        private static readonly TraceSource TraceSource = Consts.Create();
        #endregion

        #region Public Methods

        public static WeatherForecastFile ProcessFile(string fileName)
        {
            try
            {
                // If the file has no readable dateheure, the object comes back with no retrieval
                // date or data set by this method.
                WeatherForecastFile weatherForecast = new WeatherForecastFile();
                var fileDate = GetFileDate(fileName);
                if (fileDate.HasValue)
                {
                    weatherForecast.RetrievalDate = fileDate.Value;
                    // ReadFile is a lazy iterator: Count and each pass in ProcessDatas re-read and
                    // re-parse the file.
                    var data = ReadFile(fileName);
                    if (data.Count() > 0)
                    {
                        weatherForecast.Datas = ProcessDatas(data);
                    }
                }

                return weatherForecast;
            }
            catch (Exception ex)
            {
                TraceSource.TraceError(MeteoFranceResourcesUI.ProcessingError, fileName);
                throw;
            }
        }

        private static DateTime? GetFileDate(string fileName)
        {
            string format = @"dd/MM/yyyy - HH'h'mm' loc.'";
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // Skips to the first dateheure element and reads once more to reach its text; if
                // the element is missing, the reader ends with an empty value and null is
                // returned.
                reader.ReadToFollowing("dateheure");
                reader.Read();

                // The text has the form day/month/year - 14h30 loc.; it is taken as the server's
                // local time and converted to UTC, so the result depends on the machine's time
                // zone.
                if (DateTime.TryParseExact(reader.Value, format: format, provider: System.Globalization.CultureInfo.InvariantCulture, style: System.Globalization.DateTimeStyles.AssumeLocal, out DateTime date))
                {
                    return date.ToUniversalTime();
                }
            }
            return null;
        }

        /// <summary>
        /// Adapté à un format à 6 heures (dom2019), 3 heures (version actualisée du 07 juin 2023) et 1 heure (version actualisée du 28 sept. 2023)
        /// </summary>
        internal static DataSample<double>[] ProcessDatas(IEnumerable<WeatherForecastData> data)
        {
            var operationalData = new List<WeatherForecastData>();

            // Cutoffs come from the calendar day of the earliest entry in UTC. With the earliest
            // at 05:00 on day D, RR is kept up to midnight starting D+2, RR3 after that up to
            // 18:00 on D+3, and RR6 beyond.
            DateTime minDate = data.Min(d => d.Date).ToUniversalTime();

            DateTime datePlusTwoDaysUTC = minDate.Date.AddDays(2);
            DateTime datePlusThreeDaysAtSixpmUTC = minDate.Date.AddDays(3).AddHours(18);

            // 1 hour data
            var data24h = data.Where(d => d.Tag == "RR" && d.Date.ToUniversalTime() <= datePlusTwoDaysUTC);
            // RR and RR3 must both have entries in their ranges or a FormatException is thrown;
            // RR6 is optional.
            if (data24h.Count() > 0)
            {
                operationalData.AddRange(data24h);
            }
            else
                throw new FormatException(MeteoFranceResourcesUI.InvalidFileFormatException);

            // 3 hours data
            var data3H = data.Where(d => d.Tag == "RR3" && d.Date.ToUniversalTime() > datePlusTwoDaysUTC && d.Date.ToUniversalTime() <= datePlusThreeDaysAtSixpmUTC);
            if (data3H.Count() > 0)
            {
                List<WeatherForecastData> processedRR3Data = new List<WeatherForecastData>();
                data3H.ForEach(d => {
                    // Each RR3 total is spread over three hourly entries by CreateRRXData.
                    processedRR3Data.AddRange(CreateRRXData(d, 3));
                });
                operationalData.AddRange(processedRR3Data);
            }
            else
                throw new FormatException(MeteoFranceResourcesUI.InvalidFileFormatException);

            // 6 hours data
            var data6H = data.Where(d => d.Tag == "RR6" && d.Date.ToUniversalTime() > datePlusThreeDaysAtSixpmUTC);
            if(data6H.Count() > 0)
            {
                List<WeatherForecastData> processedRR6Data = new List<WeatherForecastData>();
                data6H.ForEach(d => {
                    processedRR6Data.AddRange(CreateRRXData(d, 6));
                });
                operationalData.AddRange(processedRR6Data); 
            }

            // check null data
            if (operationalData.Any(e => !e.Value.HasValue))
            {
                // Any entry still without a value fails the whole file, naming the first such
                // entry's date and tag.
                var d = operationalData.First(e => !e.Value.HasValue);
                throw new Exception(StringHelper.FormatCurrentUICulture(MeteoFranceResourcesUI.NullDataException, d.Date, d.Tag));
            }

            // Samples are sorted by date only; entries sharing a date are not merged.
            return operationalData.OrderBy(e => e.Date).Select(e => InfluxDataSampleHelper.CreateRaw(e.Date, e.Value.Value, true, DataSampleQuality.Good)).ToArray();
        }

        /// <summary>
        /// Each prev row is parsed into pairs of element name and text. It then yields three
        /// entries, for RR6, RR3 and RR in that order, at the row's VALIDITE time, whether or not
        /// they hold a value.
        /// </summary>
        internal static IEnumerable<WeatherForecastData> ReadFile(string fileName)
        {
            TraceSource.TraceInformation(MeteoFranceResourcesUI.ProcessingFile, fileName);
            var parseResult = ParseFile(fileName);
            foreach (var line in parseResult.Where(e => !string.IsNullOrWhiteSpace(e)))
            {
                List<LineContent> contents = new List<LineContent>();
                using (StringReader stringReader = new StringReader(line))
                {
                    using (XmlTextReader reader = new XmlTextReader(stringReader))
                    {
                        bool onElement = false;
                        // When onElement is set, Read is skipped so the element the reader already
                        // stands on is handled on this pass.
                        while ((onElement || reader.Read()) && !reader.EOF)
                        {
                            onElement = false;
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                LineContent content = new LineContent
                                {
                                    Property = reader.Name,
                                };

                                // An empty element such as <RR/> has no content or end tag to read.
                                if (reader.IsEmptyElement)
                                {
                                    contents.Add(content);
                                    continue;
                                }

                                reader.Read();
                                if (reader.NodeType == XmlNodeType.Text)
                                {
                                    content.Value = reader.Value;
                                    contents.Add(content);
                                }
                                else if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // An element with start and end tags but no text, such as
                                    // <RR></RR>, is kept with a null value.
                                    content.Value = null;
                                    contents.Add(content);
                                }
                                else
                                {
                                    // A child that directly follows its parent's tag is read on
                                    // the next pass.
                                    onElement = reader.NodeType == XmlNodeType.Element;
                                }
                            }
                        }
                    }
                }

                // SingleOrDefault throws if a row has VALIDITE twice; a row without it throws the
                // FormatException below.
                var dateLinecontent = contents.SingleOrDefault(e => e.Property == "VALIDITE");
                if(dateLinecontent != null)
                {
                    string format = @"yyyyMMddHHmm";
                    // The text must be exactly twelve digits in yyyyMMddHHmm form; if it does not
                    // parse, the row yields nothing and no error is raised.
                    if (DateTime.TryParseExact(dateLinecontent.Value, format, provider: null, style: DateTimeStyles.AdjustToUniversal, out DateTime date))
                    {
                        // Dates obtained from web sevice are in local time. Insert in UTC time. 
                        date = date.ToUniversalTime();

                        // data if null, always insert RRX data
                        var rr6 = contents.SingleOrDefault(e => e.Property == "RR6");
                        // Each of the three tags must appear exactly once. SingleOrDefault throws
                        // on a duplicate, and a missing tag gives null, which
                        // ConvertToWeatherForecastData reads from and so throws.
                        yield return ConvertToWeatherForecastData(rr6, date);

                        var rr3 = contents.SingleOrDefault(e => e.Property == "RR3");
                        yield return ConvertToWeatherForecastData(rr3, date);

                        var rr = contents.SingleOrDefault(e => e.Property == "RR");
                        yield return ConvertToWeatherForecastData(rr, date);
                    }
                }
                else
                {
                    throw new FormatException(MeteoFranceResourcesUI.InvalidDateException);
                }
            }
        }

        /// <summary>
        /// Collects each prev element as one XML string with newlines removed.
        /// </summary>
        private static List<string> ParseFile(string fileName)
        {
            var result = new List<string>();
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                while (reader.Read() && !reader.EOF)
                {
                    if (reader.Name == "prev")
                    {
                        // ReadOuterXml leaves the reader on the node after the row, which may be
                        // the next row.
                        while (reader.NodeType == XmlNodeType.Element && reader.Name == "prev")
                        {
                            // Returns the element with its children and moves the reader past it.
                            var content = reader.ReadOuterXml();
                            result.Add(content.Replace("\n", string.Empty));
                            reader.MoveToNextAttribute();
                        }
                    }
                }
            }

            // The entry at index 63 and the last entry are dropped, so the list must hold at least
            // 64 rows or the indexer throws.
            string forecastVersion = result[63];
            result.Remove(forecastVersion);

            string lastVersion = result.Last();
            result.Remove(lastVersion);

            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one entry from a tag and its text. Blank text leaves Value null, and text such as
        /// 1.2 is parsed with invariant culture as 1.2. Anything else throws a FormatException
        /// naming the date, tag and text.
        /// </summary>
        private static WeatherForecastData ConvertToWeatherForecastData(LineContent content, DateTime date)
        {
            WeatherForecastData data = new WeatherForecastData
            {
                Date = date,
                Tag = content.Property,
                Value = null,
            };

            if (!string.IsNullOrWhiteSpace(content.Value))
            {
                if (double.TryParse(s: content.Value, style: System.Globalization.NumberStyles.Number, provider: System.Globalization.CultureInfo.InvariantCulture, result: out double rrValue))
                {
                    // IDF format : Millimètre abat (mm = L/m2) /// Keep using mm in project, do not convert to L/m2
                    data.Value = rrValue;
                }
                else
                    throw new FormatException(StringHelper.FormatCurrentUICulture(MeteoFranceResourcesUI.InvalidDataException, date, content.Property, content.Value));
            }
            return data;
        }


        private static List<WeatherForecastData> CreateRRXData(WeatherForecastData rrXData, int x)
        {
            var result = new List<WeatherForecastData>();
            // A null total stays null through the division; the new entries carry no Tag.
            var rrXValue = rrXData.Value/ (double)x;
            // With x = 3, an RR3 of 6.0 at 12:00 gives 2.0 at 12:00, 11:00 and 10:00, the value's
            // own hour and the hours before it.
            for (var i=1; i <= x; i++)
            {
                result.Add(new WeatherForecastData
                {
                    Date = rrXData.Date.AddHours(1 - i),
                    Value = rrXValue,
                });
            }
            return result;
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Holds one XML element's name and its text, which is null when the element has none.
        /// </summary>
        private class LineContent
        {
            #region Public Properties

            public string Property { get; set; }

            public string Value { get; set; }

            #endregion Public Properties
        }
        #endregion
    }
}
