// Stand-in for Syncfusion's SfPdfViewer for Xamarin.Forms (a paid package, not served here): own code
// written from the app's calls, not the vendor's. A headless renderer that keeps the document it loads.
using System;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : View
    {
        public Toolbar Toolbar { get; } = new Toolbar();

        /// <summary>The bytes of the document loaded last (null before any).</summary>
        public byte[] DocumentBytes { get; private set; }

        public void LoadDocument(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                DocumentBytes = copy.ToArray();
            }
            OnPropertyChanged(nameof(DocumentBytes));
        }
    }
}
