/*
 * Reads a raster text file into a SpatialField. The file has five header lines of "name value"
 * pairs, then one line of space-separated values per row. Each stored value is the raw value
 * scaled by 0.1, and the first data line goes to the top row.
 */
using System;
using System.Globalization;
using System.IO;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Radcast.Calamar;
internal static class CalamarGridReader
{
    public static SpatialField ReadFile(string name)
    {
        using (StreamReader reader = new StreamReader(name))
        {
            return Read(reader);
        }
    }

    public static SpatialField Read(StreamReader reader)
    {
        // header
        int ncols = 0; 
        int nrows = 0;
        double xllcorner = 0;
        double yllcorner = 0;
        // The header is exactly five lines; lines with names other than these four are skipped.
        for (int i = 0; i < 5; i++)
        {
            string line = reader.ReadLine();
            if (line.StartsWith("ncols "))
            {
                ncols = Convert.ToInt32(line.Replace("ncols ", string.Empty));
            }
            else if (line.StartsWith("nrows "))
            {
                nrows = Convert.ToInt32(line.Replace("nrows ", string.Empty));
            }
            else if (line.StartsWith("xllcorner "))
            {
                xllcorner = Convert.ToDouble(line.Replace("xllcorner ", string.Empty).Replace('.', ','));
            }
            else if (line.StartsWith("yllcorner "))
            {
                yllcorner = Convert.ToDouble(line.Replace("yllcorner ", string.Empty).Replace('.', ','));
            }
        }

        // data
        SpatialField result = new SpatialField(ncols, nrows);
        int y = 0;
        while (!reader.EndOfStream)
        {
            int x = 0;
            string line = reader.ReadLine();
            // Empty tokens from repeated spaces are skipped, so several spaces between values are
            // allowed.
            foreach (string valueString in line.Split(' '))
            {
                if (valueString != string.Empty)
                {
                    // Reading "25" stores 2.5, and row y is stored at nrows - y - 1.
                    result[x, nrows - y - 1] = Convert.ToDouble(valueString, CultureInfo.InvariantCulture) * 0.1;
                    x++;
                }
            }

            // Each line must hold exactly ncols values.
            if (x != ncols)
            {
                throw new RankException(CalamarResources.InvalideNumberOfColumns);
            }

            y++;
        }

        // The line count must equal nrows.
        if (y != nrows)
        {
            throw new RankException(CalamarResources.InvalideNumberOfRows);
        }

        return result;
    }
}
