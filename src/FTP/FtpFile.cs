/*
 * Immutable pair of a file name or path and its modified time, produced by FTPProvider listings.
 * Only this assembly can construct one.
 */
using System;

namespace FendaVia.Influx.Radcast.FTP
{
    public sealed class FtpFile
    {
        private readonly DateTime modifiedTime;
        private readonly String name;

        internal FtpFile(String name, DateTime modifiedTime)
        {
            this.modifiedTime = modifiedTime;
            this.name = name;
        }

        public DateTime ModifiedTime { get { return modifiedTime; } }

        public String Name { get { return name; } }
    }

}
