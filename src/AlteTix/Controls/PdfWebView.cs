/*
 * A WebView subclass that adds nothing and behaves exactly as WebView.
 */
using Xamarin.Forms;

namespace AlteTix.Controls
{
    public class PdfWebView : WebView
    {
    }
}
