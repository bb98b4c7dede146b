/*
 * Contract for listing remote files up to a time and extension, and downloading them locally.
 */
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Radcast.FTP;
public interface IFTPProvider
{
    List<FtpFile> GetFiles(FTPContext context, DateTime maxTime, string extension);

    List<string> DownloadFilesTo(FTPContext context, List<FtpFile> files, string outputDirectory, bool overrideExistingFile);
}
