/*
 * Builds one configured FtpWebRequest from an FTPContext for a given FTP method. The provider
 * calls it once for the listing and once per downloaded file.
 */
using System;
using System.Net;

namespace FendaVia.Influx.Radcast.FTP
{
    internal static class FTPHelper
    {
        public static FtpWebRequest CreateFTPRequest(FTPContext context, String method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(context.Url);
            request.Credentials = new NetworkCredential(context.Credentials.UserName, context.Credentials.Password);
            request.EnableSsl = context.UseSsl;
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            // Both the context flag and the shared proxy configuration must enable it; otherwise
            // the request keeps its default proxy.
            if (context.UseProxy)
            {
                InternetProxyConfiguration proxyConfig = InternetProxyConfiguration.GetConfiguration();
                if (proxyConfig.UseProxy)
                {
                    request.Proxy = proxyConfig.WebProxy;
                }
            }

            request.Method = method;
            return request;
        }

    }
}
