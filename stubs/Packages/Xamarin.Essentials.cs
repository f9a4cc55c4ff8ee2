// Stand-in for Xamarin.Essentials' Geocoding (the package is not served here): own code written from the
// app's calls, not the vendor's. The device geocoder answers the placemarks the host or a test sets
// (Geocoding.Placemarks), none by default. Nothing else of Xamarin.Essentials is defined, so that
// pages importing it beside Xamarin.Forms see no second Color, Position or Location.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Placemark
    {
        public string AdminArea { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string SubAdminArea { get; set; }
        public string SubLocality { get; set; }
        public string SubThoroughfare { get; set; }
        public string Thoroughfare { get; set; }
    }

    public static class Geocoding
    {
        static IEnumerable<Placemark> placemarks = new Placemark[0];

        /// <summary>Host side: what the geocoder answers for any position (null: none).</summary>
        public static IEnumerable<Placemark> Placemarks
        {
            get => placemarks;
            set => placemarks = value ?? new Placemark[0];
        }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult<IEnumerable<Placemark>>(Placemarks.ToList());
    }
}
