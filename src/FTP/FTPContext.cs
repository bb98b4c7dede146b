/*
 * Holds what the FTP helper and provider read on each call: credentials, target URL, SSL and proxy
 * flags, the execution context whose cancellation token is checked, and the progress sink. Only
 * Url stays writable after construction.
 */
using FendaVia;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Radcast.FTP;
using System;


namespace FendaVia.Influx.Radcast.FTP
{
    public class FTPContext
    {
        public FTPContext(string username, string password, string url, bool useSsl, IInfluxTaskExecutionContext context, TaskProgress progress, bool useProxy)
        {
            this.Credentials = new FtpCredential(username, password);
            this.Url = url;
            this.UseSsl = useSsl;
            this.ExecutionContext = context;
            this.Progress = progress;
            UseProxy = useProxy;
        }

        public FtpCredential Credentials { get; private set; }

        /// <summary>
        /// DownloadFilesTo overwrites this with each file's URL, so afterwards it holds the last
        /// file's URL.
        /// </summary>
        public String Url { get; set; }

        public Boolean UseSsl { get; private set; }

        public Boolean UseProxy { get; private set; }

        public IInfluxTaskExecutionContext ExecutionContext { get; private set; }

        public TaskProgress Progress { get; private set; }
    }
}
