/*
 * One row of a pluvio CSV file as read by PluvioFileReader: poste code, name, UTC hour and value.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Pluvio
{
    using System;
    public class PluvioData
    {
        public string Poste { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public double Value { get; set; }
    }
}
