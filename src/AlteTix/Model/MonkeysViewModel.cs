/*
 * Fixed carousel data: four slides, each pairing an image file with a caption, created per
 * instance in an ObservableCollection for binding.
 */
using System.Collections.ObjectModel;

namespace AlteTix.Model
{
    public class MonkeysViewModel
    {
        public ObservableCollection<Zoo> Zoos { get; set; }

        public MonkeysViewModel()
        {
            // The order here is the order of the slides.
            Zoos = new ObservableCollection<Zoo>
            {
                new Zoo { ImageUrl = "slide1.jpg", Name = "Laboratory" },
                new Zoo { ImageUrl = "slide2.jpg", Name = "Home Sample Collection" },
                new Zoo { ImageUrl = "slide3.jpg", Name = "Consultants" },
                new Zoo { ImageUrl = "slide4.jpg", Name = "Online Reports" }
            };
        }
    }
}
