using System;

namespace FendaVia.Influx.Radcast.FTP
{
    /// <summary>
    /// User name and password of one FTP or local-folder acquisition.
    /// </summary>
    public sealed class FtpCredential
    {
        public FtpCredential(String userName, String password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        public String UserName { get; private set; }

        public String Password { get; private set; }
    }
}
