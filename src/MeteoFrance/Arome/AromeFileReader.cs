/*
 * Reads a zip of gridded text forecasts into spatial samples for one AromeSource. ReadZip extracts
 * the zip into a fresh temp folder and takes the forecast date from a 14-digit yyyyMMddHHmmss run
 * in the file name. It then hands each extracted file to ProcessGrids, which parses the
 * GRIB-headed blocks into AromeGrid arrays and deletes the file. ProcessZip shifts the date by
 * TimeOffsetSeconds, then scales, flips and optionally mirrors each grid, stamping it at the
 * shifted date plus its hour offset.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Em2s;
    using Em2s.TimeSeries;
    using Influx.Radcast.Panthere.Resources;
    using Influx.TimeSeries;

    public class AromeFileReader : IAromeFileReader
    {
        private static readonly string NumberRegexPattern = @"(\d{14})";
        private static readonly TraceSource TraceSource = Consts.Create();

        public AromeForecastData ProcessZip(string fileName, AromeSource source)
        {
            try
            {
                TraceSource.TraceInformation(Resources.AromeResources.ProcessingFile, fileName);
                var forecastGrids = ReadZip(fileName, source.GridNameFilter);
                if (forecastGrids == null)
                {
                    return null;
                }

                // Example: a name stamped 12:00:00 with the default TimeOffsetSeconds of -3600
                // gives 11:00:00, and a grid with Offset 3 is then stamped 14:00:00.
                var fcdt = forecastGrids.ForecastDate.AddSeconds(source.TimeOffsetSeconds);
                var records = new List<DataSample<SpatialField>>();
                foreach (var grid in forecastGrids.Grids)
                {
                    var data = new SpatialField(grid.Columns, grid.Rows);
                    for (var x = 0; x < grid.Columns; x++)
                    {
                        for (var y = 0; y < grid.Rows; y++)
                        {
                            // Each value becomes raw * DataScale + DataOffset, e.g. 2.5 * 10 + 1 =
                            // 26. The y index is flipped back because ProcessGrids wrote a block's
                            // first text row into its last row: with Rows = 3 that row, stored at
                            // 2, lands at 3 - 2 - 1 = 0.
                            data[x, (grid.Rows - y - 1)] = (((grid.Datas[x, y])) * source.DataScale) + source.DataOffset;
                        }
                    }

                    data = ApplyInvertSettings(data, source.InvertLeftRight, source.InvertTopBottom);
                    records.Add(InfluxDataSampleHelper.CreateRaw(fcdt.AddHours(grid.Offset), data, true, DataSampleQuality.Good));
                }

                return new AromeForecastData(records, fcdt);
            }
            catch
            {
                TraceSource.TraceError(Resources.AromeResources.ProcessingError, fileName);
                throw;
            }
        }

        /// <summary>
        /// Returns the same instance when neither flag is set. Otherwise it builds a new mirrored
        /// field: with XLength 4, column 0 moves to 3 and 3 moves to 0, and rows are mirrored
        /// likewise.
        /// </summary>
        private static SpatialField ApplyInvertSettings(SpatialField spatialField, bool invertLeftRight, bool invertTopBottom)
        {
            if (!invertLeftRight && !invertTopBottom)
            {
                return spatialField;
            }

            var newField = new SpatialField(spatialField.XLength, spatialField.YLength);
            for (var x = 0; x < spatialField.XLength; x++)
            {
                for (var y = 0; y < spatialField.YLength; y++)
                {
                    var xIndex = invertLeftRight ? spatialField.XLength - x - 1 : x;
                    var yIndex = invertTopBottom ? spatialField.YLength - y - 1 : y;

                    newField[xIndex, yIndex] = spatialField[x, y];
                }
            }

            return newField;
        }

        private AromeForecastGrids ReadZip(string fileName, string filter)
        {
            // The folder is named after the zip without its extension and is removed first, so
            // files left from an earlier extraction of the same name are not read again.
            var destDir = Path.Combine(InfluxEnvironment.TempDirectory, Path.GetFileNameWithoutExtension(fileName));
            if (Directory.Exists(destDir))
            {
                Directory.Delete(destDir, true);
            }

            var matches = Regex.Match(fileName, NumberRegexPattern);
            var files = ZipHelper.UnZipFile(fileName, destDir, filter, true);
            // When no timestamp parses, the extracted folder is deleted and the function returns
            // null.
            if (DateTime.TryParseExact(matches.Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var forecastDate))
            {
                forecastDate = DateTime.SpecifyKind(forecastDate, DateTimeKind.Utc);
                var forecastGrids = new AromeForecastGrids(forecastDate);
                foreach (var file in files)
                {
                    var fi = new FileInfo(file);
                    var grids = ProcessGrids(fi);
                    if (grids.Count > 0)
                    {
                        forecastGrids.Grids.AddRange(grids);
                    }
                }
                Directory.Delete(destDir, true);
                return forecastGrids;
            }

            Directory.Delete(destDir, true);
            return null;
        }

        /// <summary>
        /// Parses one text file of consecutive blocks. Each block is a GRIB line whose 14th
        /// space-separated token is the hour offset, a line holding column and row counts, one
        /// skipped line, and Rows lines of space-separated values. Every block must match the size
        /// of the blocks before it. Each stored value is the file value minus what earlier blocks
        /// already hold for that cell, so values that run as totals become per-step amounts.
        /// </summary>
        private List<AromeGrid> ProcessGrids(FileInfo file)
        {
            if (!file.Exists)
            {
                throw new FileNotFoundException(file.Name);
            }

            var retVal = new List<AromeGrid>();
            var grid = new AromeGrid();
            var previous = new AromeGrid();
            var currentRow = 0;
            var delimiters = new[] { " " };
            using (var sr = new StreamReader(file.FullName))
            {
                while (!sr.EndOfStream)
                {
                    var l = sr.ReadLine();

                    // GRIB-s sorna visszafele tömb van, sor és oszlop számok - x,y hibás értelmezése miatt
                    if (l.StartsWith("GRIB", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A block is kept only once a header was read for it, so the empty grid
                        // created before the first header is never added.
                        if (grid.PropertyRead)
                        {
                            retVal.Add(grid);
                        }

                        grid = new AromeGrid();
                        var offset = l.Split(' ')[13];
                        grid.Offset = int.Parse(offset, CultureInfo.InvariantCulture);
                        l = sr.ReadLine();
                        var tmp = l.Split(' ');
                        var columns = tmp[0];
                        var rows = tmp[1];

                        grid.Columns = int.Parse(columns, CultureInfo.InvariantCulture);
                        grid.Rows = int.Parse(rows, CultureInfo.InvariantCulture);
                        // The long product avoids int overflow. A block claiming more cells than
                        // the file has bytes is rejected: for example, 2000 x 2000 = 4,000,000
                        // cells against a 1,000,000-byte file.
                        if (grid.Columns < 0 || grid.Rows < 0 || (long)grid.Columns * grid.Rows > file.Length)
                        {
                            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid grid dimensions {0} x {1}", grid.Columns, grid.Rows));
                        }

                        if (retVal.Any(e => e.Columns != grid.Columns || e.Rows != grid.Rows))
                        {
                            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid grid dimensions {0} x {1}", grid.Columns, grid.Rows));
                        }

                        grid.Datas = new double[grid.Columns, grid.Rows];
                        if (!previous.PropertyRead)
                        {
                            previous.Datas = grid.Datas;
                            previous.PropertyRead = true;
                        }

                        // Rows fill from the last index downward, so a block's first value line
                        // goes to row Rows - 1.
                        currentRow = grid.Rows - 1;
                        // The line after the dimensions is discarded; the next line is the first
                        // row of values and is parsed further down in this same pass.
                        l = sr.ReadLine();
                        grid.PropertyRead = true;
                        l = sr.ReadLine();
                    }

                    var lineVals = l.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    // Before any header, Columns is 0, so only an empty line passes; inside a
                    // block, every line must hold exactly Columns values.
                    if (lineVals.Length > grid.Columns || (grid.Columns > 0 && lineVals.Length < grid.Columns))
                    {
                        throw new InvalidDataException(string.Format(PanthereResources.InvalidColumnCount, grid.Columns, lineVals.Length));
                    }

                    // A value line arriving after the block's last row has been filled takes
                    // currentRow below zero and is rejected.
                    if (grid.Columns > 0 && currentRow < 0)
                    {
                        throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid grid dimensions {0} x {1}", grid.Columns, grid.Rows));
                    }

                    for (var column = 0; column < grid.Columns; column++)
                    {
                        var val = double.Parse(lineVals[column], CultureInfo.InvariantCulture);
                        // Only earlier blocks are in retVal here, and the sum is 0 for the first
                        // block. Example: a file value of 5.3 with 4.1 already stored gives 1.2,
                        // and any result below zero is stored as 0.
                        double previousVal = retVal.Sum(e => e.Datas[column, currentRow]);
                        var currentVal = Math.Round(val - previousVal, 2);
                        if (currentVal < 0)
                        {
                            currentVal = 0;
                        }

                        grid.Datas[column, currentRow] = currentVal;
                    }

                    currentRow--;
                }
                // The last block has no following GRIB line to close it, so it is stored here once
                // the file ends.
                if (grid.PropertyRead)
                {
                    retVal.Add(grid);
                }
            }

            File.Delete(file.FullName);
            return retVal;
        }
    }
}
