/*
 * Holds an image URL and a name; the constructor sets nothing.
 */
namespace AlteTix
{
    public class Zoo
    {
        public string ImageUrl { get; set; }
        public string Name { get; set; }

        public Zoo()
        {
        }
    }
}
