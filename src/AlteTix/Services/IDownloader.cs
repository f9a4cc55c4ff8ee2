/*
 * Contract for opening a download stream for a PDF URL.
 */
using System.IO;

namespace AlteTix.Services
{
    public interface IDownloader
    {
        Stream DownloadPdfStream(string URL, string documentName);
    }
}
