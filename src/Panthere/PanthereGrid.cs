using FendaVia.Em2s;

namespace FendaVia.Influx.Radcast.Panthere
{
    /// <summary>
    ///     Grid of panthere
    /// </summary>
    public class PanthereGrid
    {
        /// <summary>
        ///     Instanciate a panthere grid
        /// </summary>
        /// <param name="offset">Offset in minutes</param>
        public PanthereGrid(int offset)
        {
            Offset = offset;
        }

        /// <summary>
        ///     Instanciate a panthere grid
        /// </summary>
        /// <param name="columns">Number of columns</param>
        /// <param name="rows">Number of rows</param>
        /// <param name="offset">Offset in minutes</param>
        public PanthereGrid(int columns, int rows, int offset)
            : this(offset)
        {
            Columns = columns;
            Rows = rows;
            // The array is indexed as column then row.
            Datas = new double?[Columns, Rows];
        }

        /// <summary>
        ///     Offset in minutes
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        ///     Number of columns
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        ///     Number of rows
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        ///     Coordinates of the origin
        /// </summary>
        public Location Coordinates { get; set; }

        /// <summary>
        ///     Size of the cell in metric
        /// </summary>
        public double CellSize { get; set; }

        /// <summary>
        ///     Missing value
        /// </summary>
        public double MissingValue { get; set; }

        /// <summary>
        ///     Gets the datas
        /// </summary>
        public double?[,] Datas { get; set; }
    }
}
