/*
 * Holds the rows read from one pluvio file together with the file's retrieval date; Datas starts
 * empty so the reader can add rows directly.
 */
namespace FendaVia.Influx.Radcast.MeteoFrance.Pluvio
{
    using System;
    using System.Collections.Generic;
    public class PluvioFile
    {
        public PluvioFile(DateTime retrievalDate)
        { 
            this.RetrievalDate = retrievalDate;
            this.Datas = new List<PluvioData>(); 
        }

        public DateTime RetrievalDate { get; set; }
        public List<PluvioData> Datas { get; set; }
         
    } 
}
