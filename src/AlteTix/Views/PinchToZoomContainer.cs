using Xamarin.Forms;

namespace AlteTix.Views
{
    public class PinchToZoomContainer : ContentView
    {
    }
}
