/*
 * Address search page. As the search text changes, it calls the geocoding endpoint under
 * Setings.MapsUrl and lists the results. Tapping a result pushes RequestSample with that place's
 * latitude, longitude and formatted address.
 */
using System;
using System.Net.Http;
using AlteTix.Helpers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlacesSearch : ContentPage
    {
        public PlacesSearch()
        {
            InitializeComponent();
        }

        private async void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            // Fewer than three characters clears the list and sends no request.
            if (string.IsNullOrEmpty(text) || text.Length < 3)
            {
                MyListView.ItemsSource = null;
                return;
            }
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var httpClient = new HttpClient();
                    // The text is escaped so that spaces and symbols stay one query value.
                    var url = Setings.MapsUrl + "/maps/api/geocode/json?address=" + Uri.EscapeDataString(text) + "&key=YOUR_GOOGLE_MAPS_API_KEY";
                    var json = await httpClient.GetStringAsync(url);
                    var response = JsonConvert.DeserializeObject<RequestSample.GeocodingResponse>(json);
                    // Replies can arrive out of order while typing continues; only a reply for the
                    // text still in the search box is shown, so an older reply cannot replace
                    // newer results.
                    if (search.Text == text)
                        MyListView.ItemsSource = response.results;
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a geocoding result are ignored.
            var place = e.Item as RequestSample.results;
            if (place == null)
                return;
            var lat = place.geometry.location.lat.ToString();
            var lng = place.geometry.location.lng.ToString();
            // The coordinates are passed on as strings.
            await Navigation.PushAsync(new RequestSample(lat, lng, place.formatted_address));
        }
    }
}
