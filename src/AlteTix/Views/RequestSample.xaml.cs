/*
 * Lets the user choose a place on a map, pick a sector, attach a photo and send a sample request
 * order to the backend API. Either constructor centres the map, from a saved search or from the
 * device's position, and subscribes to camera moves. Each move shifts the single pin and
 * reverse-geocodes the new centre into the address field. The coordinates are shared through the
 * static Setings fields, which the submit handler reads back when it builds the order. The chosen
 * photo is resized and kept as JPEG bytes, which are both shown on the page and sent as the
 * order's prescription.
 */
using AlteTix.Helpers;
using AlteTix.Model;
using AlteTix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.ImageEdit;
using Plugin.ImageEdit.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Image = Xamarin.Forms.Image;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Syncfusion.SfCalendar.XForms;
using Color = Xamarin.Forms.Color;
using CarouselView.FormsPlugin.Abstractions;
using MvvmHelpers;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestSample : ContentPage
    {
        /// <summary>
        /// Resized JPEG of the chosen picture. It stays null until a photo is taken or picked, so
        /// an order sent without one carries no prescription and the zoom popup receives null.
        /// </summary>
        byte[] jpegBytes;
        /// <summary>
        /// Raw bytes of the last photo read from the camera or gallery, before resizing.
        /// </summary>
        byte[] contents;
        /// <summary>
        /// Backing list for the sector picker, replaced on every GetSectors call.
        /// </summary>
        List<tblSector> sectors = new List<tblSector>();
        /// <summary>
        /// The one pin used by the page. It is added to map.Pins when the map is first centred, and
        /// the camera handler only moves it.
        /// </summary>
        readonly Pin _pinT = new Pin();
        /// <summary>
        /// One order object reused across submit attempts, so every field is reassigned before each
        /// POST.
        /// </summary>
        tblUserRequestOrder reqorder = new tblUserRequestOrder();
        public RequestSample(string lat, string lon, string address)
		{
			InitializeComponent ();
            // Runs synchronously in practice because it contains no await, so the map is centred
            // and the pin added before the camera handler below is attached.
            GetLocationFromSearch(lat, lon, address);
            map.UiSettings.MyLocationButtonEnabled = true;
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
            // Fires after every pan or zoom. The coordinates are turned to strings in the current
            // culture, and GetCurrentAddress parses them back in the same culture.
            map.CameraChanged += (object sender, CameraChangedEventArgs args) =>
            {
                var position = args.Position;
                _pinT.Position = new Position(position.Target.Latitude, position.Target.Longitude);

                GetCurrentAddress(position.Target.Latitude.ToString(), position.Target.Longitude.ToString());

            };
            // Seeds the shared coordinates with the passed values. A later camera move overwrites
            // them through GetCurrentAddress.
            Setings.Longitude = lon;
            Setings.Latitude = lat;
        }
        
        /// <summary>
        /// Opens the page at the device's current position.
        /// </summary>
        public RequestSample ()
		{
			InitializeComponent ();
            // Fire-and-forget async call, so the constructor finishes before the position is known
            // and the map is centred.
            GetCurrentLocation();
            map.UiSettings.MyLocationButtonEnabled = true;
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
            map.CameraChanged += (object sender, CameraChangedEventArgs args) =>
            {
                var position = args.Position;
                _pinT.Position = new Position(position.Target.Latitude, position.Target.Longitude);
                
                GetCurrentAddress(position.Target.Latitude.ToString(), position.Target.Longitude.ToString());
                
            };
        }


        /// <summary>
        /// Shape of the reverse-geocoding JSON. The property names mirror the JSON keys so Json.NET
        /// can fill them without attributes.
        /// </summary>
        public class GeocodingResponse
        {
            public results[] results { get; set; }
            public string status { get; set; }
        }



        public class results
        {
            public string formatted_address { get; set; }
            public geometry geometry { get; set; }
            public string[] types { get; set; }
            public address_component[] address_components { get; set; }
            public bool partial_match { get; set; }
        }

        public class geometry
        {
            public location location { get; set; }
            public string location_type { get; set; }
        }

        public class location
        {
            public decimal lat { get; set; }
            public decimal lng { get; set; }
        }

        public class address_component
        {
            public string long_name { get; set; }
            public string short_name { get; set; }
            public string[] types { get; set; }
        }

        /// <summary>
        /// latlng must be "lat,lng" with '.' decimals, for example "24.86,67.01". The method writes
        /// the first result's formatted address into Addresstext, replacing anything the user
        /// typed, and also returns the whole response.
        /// </summary>
        public async Task<GeocodingResponse> GeocodeAddress(String latlng)// getting the address of he specific lat and lon in google map
        {
            using var httpClient = new HttpClient();
            var url = string.Format(
                 Setings.MapsUrl + "/maps/api/geocode/json?latlng={0}&key=YOUR_GOOGLE_MAPS_API_KEY", latlng);

            var jsonResult = await httpClient.GetStringAsync(url);

            var jsonResponse = JsonConvert.DeserializeObject<GeocodingResponse>(jsonResult);
            var status = jsonResponse.status;
            // Any status other than "OK" becomes an ApplicationException. Both callers catch it
            // and ignore it, so the address field simply keeps its old text.
            if (status != "OK")
            {
                throw new ApplicationException(
                    "An error occurred with Google's Geocoding Service: " + status);
            }
            Addresstext.Text = jsonResponse.results[0].formatted_address;

            return jsonResponse;
        }
        /// <summary>
        /// Centres the map on a stored position with a 50 m radius and places the pin there. The
        /// stored address is shown as is, with no geocoding.
        /// </summary>
        public async void GetLocationFromSearch(String lat, String lng, String address)// getting the saved search data
        {
            map.MoveToRegion(
                   MapSpan.FromCenterAndRadius(
                   new Position(Convert.ToDouble(lat), Convert.ToDouble(lng)),
                   Distance.FromMeters(50)), true);
            _pinT.Label = "";
            _pinT.Position = new Position(Convert.ToDouble(lat), Convert.ToDouble(lng));
            Setings.Longitude = lng;
            Setings.Latitude = lat;
            Addresstext.Text = address;
            map.Pins.Add(_pinT);
        }
        /// <summary>
        /// Any failure, such as a denied location permission, a timeout or a geocoding error, is
        /// swallowed. If it happens before the pin is added, the page shows no pin.
        /// </summary>
        public async void GetCurrentLocation()// Getting current location
        {
            try
            {
                var locator = CrossGeolocator.Current;
                var position = await locator.GetPositionAsync();
                map.MoveToRegion(
                     MapSpan.FromCenterAndRadius(
                     new Position(position.Latitude, position.Longitude),
                     Distance.FromMeters(50)), true);

                // This placemark lookup is only written to the console. The visible address comes
                // from GeocodeAddress further down.
                var placemarks = await Geocoding.GetPlacemarksAsync(position.Latitude, position.Longitude);

                var placemark = placemarks?.FirstOrDefault();



                if (placemark != null)
                {
                    var geocodeAddress =
                        $"AdminArea:       {placemark.AdminArea}\n" +
                        $"CountryCode:     {placemark.CountryCode}\n" +
                        $"CountryName:     {placemark.CountryName}\n" +
                        $"FeatureName:     {placemark.FeatureName}\n" +
                        $"Locality:        {placemark.Locality}\n" +
                        $"PostalCode:      {placemark.PostalCode}\n" +
                        $"SubAdminArea:    {placemark.SubAdminArea}\n" +
                        $"SubLocality:     {placemark.SubLocality}\n" +
                        $"SubThoroughfare: {placemark.SubThoroughfare}\n" +
                        $"Thoroughfare:    {placemark.Thoroughfare}\n";
                    Console.WriteLine(geocodeAddress);
                }

                _pinT.Label = "";
                _pinT.Position = new Position(position.Latitude, position.Longitude);
                Setings.Longitude = position.Longitude.ToString();
                Setings.Latitude = position.Latitude.ToString();

                // Invariant formatting keeps '.' as the decimal separator, so the comma between
                // latitude and longitude cannot be confused with a decimal comma.
                await GeocodeAddress(position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture));
                // Added only after geocoding succeeds. An exception above skips this line.
                map.Pins.Add(_pinT);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on every camera change, so several calls can overlap. Each one shows and hides the
        /// spinner, and whichever GeocodeAddress call finishes last sets the address text.
        /// </summary>
        public async void GetCurrentAddress(String lat, String lon)// Getting current address by latlon
        {
            try
            {

                activity.IsVisible = true;
                activity.IsRunning = true;
                var placemarks = await Geocoding.GetPlacemarksAsync(Convert.ToDouble(lat), Convert.ToDouble(lon));
                // Reached only if the placemark lookup did not throw. On failure the shared
                // coordinates keep the previous centre.
                Setings.Longitude = lon;
                Setings.Latitude = lat;

                var placemark = placemarks?.FirstOrDefault();



                if (placemark != null)
                {
                    var geocodeAddress =
                        $"AdminArea:       {placemark.AdminArea}\n" +
                        $"CountryCode:     {placemark.CountryCode}\n" +
                        $"CountryName:     {placemark.CountryName}\n" +
                        $"FeatureName:     {placemark.FeatureName}\n" +
                        $"Locality:        {placemark.Locality}\n" +
                        $"PostalCode:      {placemark.PostalCode}\n" +
                        $"SubAdminArea:    {placemark.SubAdminArea}\n" +
                        $"SubLocality:     {placemark.SubLocality}\n" +
                        $"SubThoroughfare: {placemark.SubThoroughfare}\n" +
                        $"Thoroughfare:    {placemark.Thoroughfare}\n";
                    Console.WriteLine(geocodeAddress);
                }
                // The strings are parsed in the current culture and re-emitted invariantly, so a
                // latitude of 24.5 is sent as "24.5" whatever the locale.
                await GeocodeAddress(Convert.ToDouble(lat).ToString(CultureInfo.InvariantCulture) + "," + Convert.ToDouble(lon).ToString(CultureInfo.InvariantCulture));


            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on success and on the swallowed failure alike, so the spinner never stays
                // on.
                activity.IsVisible = false;
                activity.IsRunning = false;
            }


        }
        /// <summary>
        /// Passes whatever bytes are current, which is null before any photo is chosen.
        /// </summary>
        void Handle_Tapped1(object sender, EventArgs e)//clicking on the image for zooming it
        {
            Navigation.PushAsync(new ImageZoomPopup(jpegBytes));
        }
        /// <summary>
        /// Focusing the search bar opens a new PlacesSearch page on the navigation stack.
        /// </summary>
        private void focus_search(object sender, FocusEventArgs e)//clicking on the searchbar to move to placesearch page
        {
            Navigation.PushAsync(new PlacesSearch());
        }
        /// <summary>
        /// Loads the sector list from the API when online and binds it to the picker. A failure
        /// shows a generic alert and leaves the previous list in place.
        /// </summary>
        protected async void GetSectors()//Getting the sectors to list
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                try
                {
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    var responseContent = await new HttpClient().GetStringAsync(Setings.ApiUrl + "/api/GetSectors/");
                    sectors = JsonConvert.DeserializeObject<List<tblSector>>(responseContent);
                    // The collection still refers to the downloaded items, so sectors can be
                    // cleared and refilled with copies that keep only intSectorCode and strName.
                    var collection = new ObservableCollection<tblSector>(sectors);
                    sectors.Clear();
                    foreach (var item in collection)
                    {
                        tblSector sector = new tblSector();
                        sector.intSectorCode = item.intSectorCode;
                        sector.strName = item.strName;
                        sectors.Add(sector);
                    }
                    // Here sector is the picker control, because the loop's local variable of the
                    // same name is scoped to the loop body.
                    sector.ItemsSource = sectors;

                }
                catch (Exception ex)
                {
                    var err = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
                finally
                {
                    activity.IsRunning = false;
                    activity.IsVisible = false;
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }

        private void Handle_Focused_2(object sender, FocusEventArgs e)// Calling Sector list when entry is clicked
        {
            // GetSectors is not awaited, so the picker is shown and focused at once and its items
            // appear when the download completes.
            Device.BeginInvokeOnMainThread(() =>
            {
                GetSectors();
                sector.IsVisible = true;
                sector.Focus();

            });
        }

        /// <summary>
        /// Hides the picker when focus leaves it, whether or not a sector was chosen.
        /// </summary>
        private void Handle_Unfocused_1(object sender, FocusEventArgs e)// making sector invisible when entry is not in focus
        {
            sector.IsVisible = false;
        }

        /// <summary>
        /// Copies the chosen sector's name for display and its code into sectorcode, which the
        /// submit handler parses with Convert.ToInt32.
        /// </summary>
        private async void Handle_SelectedIndexChanged_1(object sender, EventArgs e)// filling sector field when sector is selected
        {
            var selectedItem = this.sector.SelectedItem as tblSector;
            if (selectedItem != null)
            {
                var id = selectedItem.intSectorCode;
                string name = selectedItem.strName;
                this.sectortext.Text = name;
                this.sectorcode.Text = id.ToString();
                sector.IsVisible = false;
                sectorlabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Asks for the picture source. Both branches read the image into contents, resize it,
        /// encode it as JPEG at quality 100 into jpegBytes and show it in prescImage.
        /// </summary>
        private async void Handle_Tapped(object sender, EventArgs e)//opening gallery and camera to select image for prescription
        {
            string action = await DisplayActionSheet("Upload Picture", "Cancel", null, "Take from camera", "Pick From Gallery");

            switch (action)
            {
                // Dismissing the sheet or tapping Cancel falls through the switch with no action.
                case "Cancel":
                    break;
                case "Take from camera":
                    var result = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                    if (result != PermissionStatus.Granted)
                    {
                        // Asks for camera permission only when it is not already granted, then
                        // uses the status returned for Permission.Camera.
                        result = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera))[Permission.Camera];
                    }
                    if (result == PermissionStatus.Granted)
                    {
                        try
                        {
                            activity.IsRunning = true;
                            activity.IsVisible = true;
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                                // The early return still runs the finally block below, so the
                                // spinner is hidden.
                                return;
                            }

                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());

                            // A null file means the user cancelled the camera, and the earlier
                            // photo is kept.
                            if (file == null)
                                return;

                            using (var ms = new MemoryStream())
                            {
                                file.GetStream().CopyTo(ms);
                                // The media file is disposed once its stream has been copied, so
                                // only the in-memory bytes are used afterwards.
                                file.Dispose();
                                this.contents = ms.ToArray();
                            }
                            IEditableImage image = await CrossImageEdit.Current.CreateImageAsync(contents);
                            var newWidth = 500;
                            var newHeight = 500;

                            image.Resize(width: newWidth, height: newHeight);
                            image.Resize(width: newWidth);
                            image.Resize(height: newHeight);
                            // After modification you may can convert the image to bytes again if needed
                            jpegBytes = image.ToJpeg(100);

                            // The lambda hands back this same MemoryStream each time the image
                            // source asks for it.
                            var stream = new MemoryStream(jpegBytes);
                            prescImage.Source = ImageSource.FromStream(() =>
                            {
                                return stream;
                            });

                            prescImage.IsVisible = true;
                        }
                        catch (Exception ex)
                        {
                            var error = ex.Message;
                            await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                            activity.IsRunning = false;
                            activity.IsVisible = false;
                        }
                        finally
                        {
                            activity.IsRunning = false;
                            activity.IsVisible = false;
                        }
                    }
                    else if (result == PermissionStatus.Unknown)
                    {
                    }
                    else
                    {
                        await DisplayAlert("Denied", "Can not continue, try again please.", "Ok");
                    }
                    break;
                // The gallery path does no permission check and shows no spinner, but otherwise
                // processes the image exactly like the camera path.
                case "Pick From Gallery":
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("No Upload", "Picking a photo is not supported.", "OK");
                        return;
                    }

                    try
                    {
                        var file1 = await CrossMedia.Current.PickPhotoAsync();
                        // A null file means the user closed the picker without choosing, and the
                        // earlier photo is kept.
                        if (file1 == null)
                            return;
                        using (var ms1 = new MemoryStream())
                        {
                            file1.GetStream().CopyTo(ms1);
                            file1.Dispose();
                            this.contents = ms1.ToArray();

                        }
                        IEditableImage image1 = await CrossImageEdit.Current.CreateImageAsync(contents);
                        var newWidth1 = 500;
                        var newHeight1 = 500;

                        image1.Resize(width: newWidth1, height: newHeight1);
                        image1.Resize(width: newWidth1);
                        image1.Resize(height: newHeight1);
                        // After modification you may can convert the image to bytes again if needed
                        jpegBytes = image1.ToJpeg(100);
                        var stream1 = new MemoryStream(jpegBytes);
                        prescImage.Source = ImageSource.FromStream(() =>
                        {
                            return stream1;
                        });

                        prescImage.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        var error = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                    }


                    break;
            }
        }

        /// <summary>
        /// Validates in order: remarks of at least 3 characters, a chosen sector, and an address of
        /// at least 3 characters. Only the first failing check is reported.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)// Order the sample
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                if (String.IsNullOrEmpty(Remarkstext.Text) || Remarkstext.Text.Length < 3)
                {
                    await DisplayAlert("Remarks", "Please enter proper Remarks with minimum 3 characters", "Ok");
                    return;
                }
                else if (String.IsNullOrEmpty(sectortext.Text))
                {
                    await DisplayAlert("Sector", "Please select Sector from list", "Ok");
                    return;
                }
                else if (String.IsNullOrEmpty(Addresstext.Text) || Addresstext.Text.Length < 3)
                {
                    await DisplayAlert("Address", "Please write proper Address", "Ok");
                    return;
                }
                else
                {
                    try
                    {
                        // Disabling the button stops a second tap from posting a duplicate order
                        // while this one is in flight.
                        billingbtn.IsEnabled = false;
                        activity.IsVisible = true;
                        activity.IsRunning = true;
                        reqorder.strRemarks = Remarkstext.Text;

                        reqorder.vbrPrescription = jpegBytes;
                        // Sector "North", street "5", block "B" and address "Main Rd" give "North,
                        // Street No - 5 Block No - B, Main Rd". Empty street or block fields leave
                        // their labels followed by nothing.
                        reqorder.strAddress = sectortext.Text + ", Street No - " + streettext.Text + " Block No - " + blocktext.Text + ", " + Addresstext.Text;
                        // A user id that is not a number throws here, and the catch below shows
                        // the exception message.
                        reqorder.intPatientCode = Convert.ToInt32(Setings.userid);
                        reqorder.strMrNo = Setings.mrno;
                        reqorder.intStatus = 1;
                        reqorder.intSectorCode = Convert.ToInt32(sectorcode.Text);
                        reqorder.strBlock = blocktext.Text;
                        reqorder.strStreet = streettext.Text;
                        // These are the last coordinates written by a constructor,
                        // GetCurrentLocation or GetCurrentAddress, parsed in the current culture
                        // they were stored in.
                        reqorder.dblLongitude = Convert.ToDouble(Setings.Longitude);
                        reqorder.dblLatitude = Convert.ToDouble(Setings.Latitude);
                        HttpClient client = new HttpClient();
                        // The whole order, including the JPEG bytes, is serialized by Json.NET,
                        // which writes a byte array as a base64 string.
                        HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(reqorder));
                        httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        HttpResponseMessage response = await client.PostAsync(Setings.ApiUrl + "/api/InsertRequestOrder", httpContent);
                        Console.WriteLine(response.IsSuccessStatusCode);

                        if (response.IsSuccessStatusCode)// if order is being uploaded succesfully
                        {
                            // After a successful send the button is hidden and Home is pushed on
                            // top of this page.
                            billingbtn.IsVisible = false;
                            await DisplayAlert("", "Order has been sent Successfully", "Ok");
                            await Navigation.PushAsync(new Home());
                        }
                        else
                        {

                            await DisplayAlert("Alert", "Somethning went wrong. Please try again", "Ok");
                            activity.IsVisible = false;
                            activity.IsRunning = false;

                        }

                    }
                    catch (Exception ex)
                    {
                        var data = ex.Message;
                        await DisplayAlert("Alert", ex.Message, "Ok");
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }
                    finally
                    {
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                        // Re-enabling here lets the user retry after a failed or thrown request.
                        billingbtn.IsEnabled = true;
                    }

                }

            }
            else
            {
                // Offline, nothing is validated or sent.
                await DisplayAlert("Message", "Please check your internet connection", "ok");
                activity.IsVisible = false;
                activity.IsRunning = false;
            }
        }

    }
}
