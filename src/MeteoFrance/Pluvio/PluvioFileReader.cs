/*
 * Reads a semicolon-separated pluvio file into a PluvioFile and saves the rows that belong to one
 * source. ReadContent takes the retrieval date from a 14-digit timestamp in the file path and
 * parses rows of four cells. ProcessFile keeps the rows whose poste equals the source's
 * PosteFilter, turns them into raw good-quality samples and saves them stamped with the retrieval
 * date. Any failure is traced with the file name and rethrown.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Pluvio
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.TimeSeries;

    public class PluvioFileReader
    {
        #region Private Fields

        private static readonly TraceSource TraceSource = Consts.Create();

        #endregion Private Fields

        #region Public Methods
        public static PluvioFile ProcessFile(string fileName, PluvioSource source)
        {
            try
            {
                // read full csv file into custom PluvioFile class to handle datasamples per sources
                var fileContent = ReadContent(fileName);
                var dataSamples = new List<DataSample<double>>();
                // Matching is exact and case-sensitive; the query is lazy and runs once for the
                // count and again for the loop.
                var pluvioDataForCurrentSource = fileContent.Datas.Where(e => e.Poste == source.PosteFilter); 

                if (pluvioDataForCurrentSource.Count() > 0) // only save data for which we are response
                {
                    foreach (var data in pluvioDataForCurrentSource)
                    {
                        // cannot insert DataSamples directly because of time offsets
                        dataSamples.Add(InfluxDataSampleHelper.CreateRaw(data.Date, data.Value, true, DataSampleQuality.Good));
                    }
                    // Nothing is saved when no row matches, but the parsed file is still returned
                    // so the caller can use its retrieval date.
                    source.SaveDataSamples(dataSamples, fileContent.RetrievalDate);
                } 
                return fileContent;
            }
            catch
            {
                TraceSource.TraceError(Radcast.MeteoFrance.Pluvio.Resources.PluvioResources.ProcessingError, fileName);
                throw;
            }
        }
         
        public static PluvioFile ReadContent(string fileName)
        {
            // This default, with the current UTC time and no rows, is what comes back when no
            // timestamp can be parsed from the path.
            var result = new PluvioFile(DateTimeHelper.UtcNowInSeconds);
            string pattern = @"(\d{14})";
            // The first run of 14 digits anywhere in the path, directories included, is read as
            // yyyyMMddHHmmss in UTC; with no match the value is empty and the parse fails.
            var retrievalTimeMatch = Regex.Match(fileName, pattern);

            var date = DateTimeHelper.UtcMinValue;
            var parsed = DateTime.TryParseExact(retrievalTimeMatch.Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);

            if (parsed)
            {
                result = new PluvioFile(date);
                TraceSource.TraceInformation(Radcast.MeteoFrance.Pluvio.Resources.PluvioResources.ProcessingFile, fileName);

                // read and process data
                using (var reader = new StreamReader(fileName, Encoding.ASCII))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // Skips a header line that starts with POSTE, so a file holding only the
                        // header has no data.
                        if (line.StartsWith("POSTE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        // Empty cells are removed before counting, so a row with a blank field has
                        // fewer than four cells and is skipped, as is a row with extra cells.
                        var cells = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (cells.Length == 4)
                        {
                            var data = new PluvioData();
                            data.Poste = cells[0];
                            data.Name = cells[1];
                            // Dates carry hour precision and are taken as UTC; a malformed date or
                            // a non-numeric value throws and aborts the whole file.
                            data.Date = DateTime.ParseExact(cells[2], "yyyyMMddHH", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                            data.Value = Convert.ToDouble(cells[3], CultureInfo.InvariantCulture);
                            result.Datas.Add(data);
                        }
                    }
                }
            }
            return result;
        }
        #endregion Public Methods

    }
}
