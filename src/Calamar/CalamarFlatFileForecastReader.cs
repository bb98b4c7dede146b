/*
 * Parses a semicolon-separated forecast file into a CalamarGrid. The file has a header line
 * carrying the run timestamp, a fixed column-name line, then one line per cell giving time-step
 * index, column, row and intensity. ReadGrid first loads every data line into DataItem records,
 * then groups them by index to build one CalarmarForecastItem per time step, each sized from the
 * largest column and row seen in its group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FendaVia.Influx.Radcast.Calamar;
internal class CalamarFlatFileForecastReader
{
    public class CalamarGrid
    {
        public CalamarGrid()
        {
            TimeSteps = new List<CalarmarForecastItem>();
        }

        public DateTime ForecastDate { get; set; }

        public List<CalarmarForecastItem> TimeSteps { get; private set; }
    }

    public class CalarmarForecastItem
    {
        public CalarmarForecastItem(TimeSpan offset, int gridWidth, int gridHeight)
        {
            Offset = offset;
            GridWidth = gridWidth;
            GridHeight = gridHeight;
            // Indexed [column, row]; any cell the file never lists stays 0.
            GridValues = new double[GridWidth, GridHeight];
        }

        public TimeSpan Offset { get; private set; }

        public int GridWidth { get; private set; }

        public int GridHeight { get; private set; }

        public double[,] GridValues { get; private set; }
    }

    private class DataItem
    {
        public int ForecastIndex { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public double Value { get; set; }
    }

    private const string ForecastFieldName = "HORODATE";

    private const string ColumnsNames = "ECHEANCE;COLONNE;LIGNE;INTENSITE";

    /// <summary>
    /// An empty file makes the first ReadLine return null, so StartsWith throws a
    /// NullReferenceException instead of the header error.
    /// </summary>
    public static CalamarGrid ReadGrid(string fileName)
    {
        using (StreamReader reader = new StreamReader(fileName))
        {
            string forecastLine = reader.ReadLine();
            if (!forecastLine.StartsWith(ForecastFieldName))
            {
                throw new InvalidDataException(CalamarResources.InvalidForecastFileHeader);
            }

            string[] parts = forecastLine.Split(';');
            // HORODATE;202502110200

            string forecastDateString = parts[1];
            // The stamp is read by position: four year digits, then two digits each for month,
            // day, hour and minute, with seconds always 0 and the kind set to UTC.
            DateTime forecastDate = new DateTime(
                int.Parse(forecastDateString.Substring(0, 4)),
                int.Parse(forecastDateString.Substring(4, 2)),
                int.Parse(forecastDateString.Substring(6, 2)),
                int.Parse(forecastDateString.Substring(8, 2)),
                int.Parse(forecastDateString.Substring(10, 2)),
                0, DateTimeKind.Utc);

            string columnsNames = reader.ReadLine();
            if (!columnsNames.Equals(ColumnsNames, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidDataException(CalamarResources.InvalidForecastFileHeader);
            }

            List<DataItem> dataLines = new List<DataItem>();
            while (!reader.EndOfStream)
            {
                parts = reader.ReadLine().Split(';');
                // The line must split into exactly four fields, so a trailing semicolon makes five
                // and is rejected.
                if (parts.Length != 4)
                {
                    throw new InvalidDataException(CalamarResources.InvalidColumnsCount);
                }

                // The integer fields are parsed with the current culture, while the intensity uses
                // the invariant culture, so its decimal separator is always '.'.
                dataLines.Add(new DataItem()
                {
                    ForecastIndex = Convert.ToInt32(parts[0]),
                    X = Convert.ToInt32(parts[1]),
                    Y = Convert.ToInt32(parts[2]),
                    Value = Convert.ToDouble(parts[3], CultureInfo.InvariantCulture)
                });
            }

            CalamarGrid result = new CalamarGrid() { ForecastDate = forecastDate };
            // GroupBy keeps groups in the order their keys first appear, so TimeSteps follow file
            // order rather than sorted offsets.
            foreach (var item in dataLines.GroupBy(i => i.ForecastIndex).Select(g => new { ForecastIndex = g.Key, Items = g }))
            {
                // The size comes from each group's own maxima, so time steps can differ in size;
                // maxima of 9 and 4 give a 10 by 5 grid.
                int gridWidth = item.Items.Max(i => i.X) + 1;
                int gridHeight = item.Items.Max(i => i.Y) + 1;
                // The index is taken as minutes: index 15 gives a 15-minute offset.
                CalarmarForecastItem forecastItem = new CalarmarForecastItem(
                    TimeSpan.FromMinutes(item.ForecastIndex),
                    gridWidth, gridHeight);
                foreach (var dataItem in item.Items)
                {
                    // Rows are flipped: with height 5, row 0 lands at index 4. A repeated cell
                    // keeps the last value read.
                    forecastItem.GridValues[dataItem.X, gridHeight - dataItem.Y - 1] = dataItem.Value;
                }
                result.TimeSteps.Add(forecastItem);
            }

            return result;
        }
    }
}
