/*
 * DependencyService implementation that opens a read stream on the URL via WebClient. The caller
 * reads and disposes the stream, and a malformed URL throws.
 */
using System;
using System.IO;
using System.Net;
using Xamarin.Forms;

[assembly: Dependency(typeof(AlteTix.Services.Downloader))]

namespace AlteTix.Services
{
    public class Downloader : IDownloader
    {
        public Stream DownloadPdfStream(string URL, string documentName)
        {
            WebClient webClient = new WebClient();
            Uri url = new Uri(URL);
            return webClient.OpenRead(url);
        }
    }
}
