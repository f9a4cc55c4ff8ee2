// Stand-in for the FFImageLoading packages (Xamarin.FFImageLoading.Forms and .Transformations; not
// served here): own code written from the app's XAML, not the vendor's. CachedImage is an Image that
// holds its transformations; nothing is drawn headless, so a transformation only names itself.
using System.Collections.Generic;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Transformations
{
    using FFImageLoading.Work;

    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";
    }
}

namespace FFImageLoading.Forms
{
    using FFImageLoading.Work;

    public class CachedImage : Xamarin.Forms.Image
    {
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}
