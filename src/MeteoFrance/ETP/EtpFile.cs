using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Radcast.MeteoFrance.ETP
{
    /// <summary>
    /// Stores the file content and retrieval date.
    /// </summary>
    public class EtpFile
    {
        /// <summary>
        /// Initialize an instance of <see cref="EtpFile"/> class.
        /// </summary>
        public EtpFile( DateTime retrievalDate )
        {
            // Datas starts empty, so a file whose name carries no timestamp still yields an object
            // with no entries.
            this.RetrievalDate = retrievalDate;
            this.Datas = new List<EtpData>();
        }

        /// <summary>
        /// Gets or sets the retrieval date.
        /// </summary>
        /// <value>The retrieval date.</value>
        public DateTime RetrievalDate { get; set; }

        /// <summary>
        /// Gets or sets the datas.
        /// </summary>
        /// <value>The datas.</value>
        public List<EtpData> Datas { get; set; }
    }
}
