// Stand-in for the ImageCircle package (Xam.Plugins.Forms.ImageCircle; not served here): own code
// written from the app's XAML, not the vendor's. A CircleImage is an Image (drawn round on a phone).
namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Xamarin.Forms.Image { }
}
