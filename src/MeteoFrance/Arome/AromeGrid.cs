/*
 * One parsed block: values indexed [column, row], an hour Offset from the forecast date, and
 * PropertyRead, which the reader sets once the block's header is read and checks before keeping
 * the block.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Arome
{
    public class AromeGrid
    {
        public AromeGrid()
        {
            PropertyRead = false;
        }

        public AromeGrid(int columns, int rows, int offset) : this()
        {
            Columns = columns;
            Rows = rows;
            Offset = offset;
            Datas = new double[Columns, Rows];
        }

        public int Offset { get; set; }

        public int Columns { get; set; }

        public int Rows { get; set; }

        public double[,] Datas { get; set; }

        public bool PropertyRead { get; set; }
    }
}
