/*
 * Menu entry holding a display name and an image file name.
 */
namespace AlteTix.Model
{
    public class menu
    {
        public string name { get; set; }
        public string image { get; set; }
    }
}
