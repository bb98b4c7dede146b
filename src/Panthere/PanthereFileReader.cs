/*
 * Turns a downloaded zip of gridded text files into spatial field samples. ReadZip unpacks the
 * archive into a fresh temporary folder, takes the reference date from digits in the zip's path
 * and parses each extracted file with ProcessSingleGrid. ProcessSingleGrid reads six header lines
 * through ReadLine and then the value rows. ProcessZip then flips each grid vertically and applies
 * the source's scale and offset. It stamps each grid at the shifted reference date plus the grid's
 * own minute offset, saves the samples and hands them to the compute dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Radcast.Panthere;
using FendaVia.Influx.Radcast.Panthere.Resources;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Radcast.Panthere
{
    /// <summary>
    ///     Class to read panthere files
    /// </summary>
    public static class PanthereFileReader
    {
        /// <summary>
        /// Header fields and value tokens are separated by any run of spaces or tabs, and every
        /// split that uses this drops empty tokens.
        /// </summary>
        private static readonly string[] delimiters = new string[] { " ", "\t" };

        /// <summary>
        ///     Process the zip file
        /// </summary>
        /// <param name="fileName">File to process</param>
        /// <returns>null if the zip does not provide information for all the grid</returns>
        public static PanthereZip ProcessZip(string fileName, PanthereSource source, IComputeDispatcher dispatcher)
        {
            try
            {
                PanthereSource.TraceSource.TraceInformation(PanthereResources.ProcessingFile, fileName);
                PanthereZip data = ReadZip(fileName, source.GridNameFilter);
                // A null from ReadZip means no date could be read from the path, so nothing is
                // saved or dispatched and the caller receives null.
                if(data == null)
                {
                    return null;
                }
                // Example: with the default TimeOffsetSeconds of -300, a file dated 12:00:00 gives
                // a reference time of 11:55:00, and a grid with offset 30 is then stamped at
                // 12:25:00.
                DateTime time = data.ForecastDate.AddSeconds(source.TimeOffsetSeconds);
                List<DataSample<SpatialField>> samples = new List<DataSample<SpatialField>>();
                foreach(PanthereGrid file in data.Files)
                {
                    SpatialField field = new SpatialField(file.Columns, file.Rows);
                    for(int col = 0; col < file.Columns; col++)
                    {
                        for(int row = 0; row < file.Rows; row++)
                        {
                            // The grid is flipped vertically: with 3 rows, field row 0 takes file
                            // row 2 and field row 2 takes file row 0, so the first line read ends
                            // up at the highest field row. A null cell stays null, because lifted
                            // double? arithmetic propagates null through the scale and offset.
                            field[col, row] = (file.Datas[col, file.Rows - row - 1] * source.DataScale) + source.DataOffset;
                        }
                    }
                    // Each grid becomes its own sample, timed at the reference time plus the
                    // minute offset taken from the grid's file name.
                    samples.Add(InfluxDataSampleHelper.CreateRaw(time.AddMinutes(file.Offset), field));
                }
                // Samples are stored first and then passed to the dispatcher, both with the same
                // reference time.
                source.TimeSeries.Source.SaveDataSamples(samples, time);
                dispatcher.AppendObservedAndForecastCompute(samples, time, source.TimeSeries);
                return data;
            }
            catch
            {
                // Logs which file failed and rethrows the original exception, so the caller
                // decides whether to carry on with other files.
                PanthereSource.TraceSource.TraceError(PanthereResources.ProcessingError, fileName);
                throw;
            }
        }

        /// <summary>
        ///     Read the zip file
        /// </summary>
        /// <param name="fileName">File to read</param>
        /// <returns>A panthere zip file structure, null if all the grids are not in the file</returns>
        public static PanthereZip ReadZip(string fileName, string filter)
        {
            // Generate a temp directory to unzip zip file
            string tempPath = Path.Combine(InfluxEnvironment.TempDirectory, Guid.NewGuid().ToString());

            // Delete it if needed
            if(Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            // Create the temp directory
            Directory.CreateDirectory(tempPath);
            // The date comes from the first run of 14 digits anywhere in the path, read as
            // yyyyMMddHHmmss.
            string dateString = @"(\d{14})";
            Match match = Regex.Match(fileName, dateString);

            // Unzip
            string[] zippedFiles = ZipHelper.UnZipFile(fileName, tempPath, filter, true);
            // parse file have date in file name
            DateTime date = DateTimeHelper.UtcMinValue;
            // If no such run exists, or its digits are not a valid date, TryParseExact returns
            // false and the 12-digit form below is tried.
            bool isParsed = DateTime.TryParseExact(match.Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date);

            if(!isParsed)
            {
                // Fallback without seconds. When a 14-digit run was invalid, this pattern matches
                // its first twelve digits, so that run is tried again in the shorter form.
                string dateReg = @"(\d{12})";
                match = Regex.Match(fileName, dateReg);
                isParsed = DateTime.TryParseExact(match.Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date);
            }

            // Without a date the extracted files are discarded unread and the caller gets null.
            if(!isParsed)
            {
                Directory.Delete(tempPath, true);
                return null;
            }

            // Marks the parsed value as UTC so later arithmetic and storage treat it as universal
            // time.
            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);

            // Read it
            PanthereZip zip = new PanthereZip(date);
            try
            {
                // Any parse error stops the loop; the finally block still removes the folder and
                // the exception reaches ProcessZip.
                foreach(string value in zippedFiles)
                {
                    // Read the single grid
                    PanthereGrid grid = ProcessSingleGrid(new FileInfo(value));

                    if(grid != null)
                    {
                        zip.Files.Add(grid);
                    }
                }
            }
            finally
            {
                // And delete it, also when a grid fails to parse
                Directory.Delete(tempPath, true);
            }

            // Grids are kept in extraction order. The list is empty when the filter matched no
            // entries.
            return zip;
        }

        /// <summary>
        /// Parses one ASCII grid file whose header lines are ncols, nrows, x corner, y corner,
        /// cellsize and nodata_value, in that order, followed by one text line per row.
        /// </summary>
        internal static PanthereGrid ProcessSingleGrid(FileInfo file)
        {
            if(!file.Exists)
            {
                throw new FileNotFoundException(file.Name);
            }
            // The minute offset is the last underscore-separated part of the name without
            // extension. For example, "rain_015.asc" gives "015", which parses to 15. A name
            // without an underscore must be a number as a whole.
            string extension = Path.GetFileNameWithoutExtension(file.Name).Split('_').Last();
            int offset = 0;
            if(!int.TryParse(extension, out offset))
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(PanthereResources.NotSupportedFilename, file.Name));
            }
            PanthereGrid grid = new PanthereGrid(offset);
            using(StreamReader reader = new StreamReader(file.FullName))
            {
                // The six header lines are read in fixed order. A missing or reordered line makes
                // ReadLine throw.
                grid.Columns = Convert.ToInt32(ReadLine(reader.ReadLine(), "ncols"));
                grid.Rows = Convert.ToInt32(ReadLine(reader.ReadLine(), "nrows"));
                // The corner lines may use either the corner or the center keyword; their values
                // are not stored in the grid.
                double xllcorner = ReadLine(reader.ReadLine(), "xllcorner", "xllcenter");
                double yllcorner = ReadLine(reader.ReadLine(), "yllcorner", "yllcenter");
                grid.CellSize = ReadLine(reader.ReadLine(), "cellsize");
                grid.MissingValue = ReadLine(reader.ReadLine(), "nodata_value");
                // The array is indexed [column, row]. Rows the file does not supply keep the
                // default null.
                grid.Datas = new double?[grid.Columns, grid.Rows];

                // Read datas
                int currentRow = 0;
                while(!reader.EndOfStream)
                {
                    // A data line beyond nrows throws. The message carries the expected count and
                    // the 1-based line number reached.
                    if(currentRow >= grid.Rows)
                        throw new InvalidDataException(string.Format(PanthereResources.InvalidRowCount, grid.Rows, currentRow + 1));
                    string[] datas = reader.ReadLine().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    // Every data line must hold exactly ncols tokens.
                    if(datas.Length != grid.Columns)
                        throw new InvalidDataException(string.Format(PanthereResources.InvalidColumnCount, grid.Columns, datas.Length));
                    for(int i = 0; i < grid.Columns; i++)
                    {
                        // Values are parsed with invariant culture, so '.' is the decimal
                        // separator. A value exactly equal to the no-data value becomes null; with
                        // nodata_value -9999, both "-9999" and "-9999.0" map to null.
                        double? value = double.Parse(datas[i], CultureInfo.InvariantCulture);
                        if(value == grid.MissingValue)
                            value = null;
                        // Data lines fill rows in file order: the first data line is row 0.
                        grid.Datas[i, currentRow] = value;
                    }
                    currentRow++;
                }
            }
            return grid;
        }

        /// <summary>
        /// Returns the numeric value of a "keyword value" header line. The line must start with one
        /// of the expected keywords.
        /// </summary>
        internal static double ReadLine(string line, params string[] expecteds)
        {
            if(expecteds == null)
            {
                throw new ArgumentNullException("expecteds");
            }
            foreach(string expected in expecteds)
            {
                // Prefix match, ignoring case, so "NCOLS 10" satisfies "ncols". The first keyword
                // that matches decides.
                if(line.StartsWith(expected, StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] array = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    // A keyword followed by no value, or by more than one token, is rejected.
                    if(array.Length != 2)
                    {
                        throw new InvalidDataException(string.Format("Unexpected Line : {0}, expecteds {1}", line, string.Join(" | ", expecteds)));
                    }
                    return double.Parse(array.Last().Trim(), CultureInfo.InvariantCulture);
                }
            }
            // Reached when the line starts with none of the expected keywords.
            throw new InvalidDataException(string.Format("Unexpected Line : {0}, expecteds {1}", line, string.Join(" | ", expecteds)));
        }
    }
}
