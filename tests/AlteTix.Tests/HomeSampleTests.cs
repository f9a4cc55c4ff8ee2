/*
 * Drives the Request Sample page through the test harness. Each test sets the fake GPS, camera,
 * gallery or permission state, then taps through the page. It then checks the map, the address
 * editor, alerts, the current page and the orders the fake server stored. The GPS fix is set
 * before the tile is tapped; the one test that leaves it unset expects no pin at all. Photos are
 * real PNG files, and the shown image is decoded afterwards. Whatever the source size, it must
 * come out as a 500 by 500 JPEG.
 */
using System.Globalization;
using AlteTix.Views;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AlteTix.Tests
{
    public class HomeSampleTests : AppTest
    {
        // The phone stands near F-7 Markaz: the nearest place the geocoder knows is Jinnah Super Market.
        static readonly Position Here = new Position(33.7210, 73.0560);
        /// <summary>
        /// The exact text the page must put in the address editor for Here; it is also the tail of
        /// the address stored with the order.
        /// </summary>
        const string F7 = "Jinnah Super Market, F-7 Markaz, Islamabad, Pakistan";

        /// <summary>
        /// Sets the fake GPS fix before tapping the tile, so the page opens already on Here. The
        /// plugin's position type differs from the map's, hence the copy field by field.
        /// </summary>
        void OpenRequestSample()
        {
            LogIn();
            CrossGeolocator.Current.Position = new Plugin.Geolocator.Abstractions.Position(Here.Latitude, Here.Longitude);
            Tap("Request Sample");
            Assert.IsType<RequestSample>(Nav.CurrentPage);
        }

        /// <summary>
        /// Focuses the sector entry, then picks from the sector picker. RunUntilIdle after each
        /// step lets queued UI work finish before the next step or the caller's assertions read the
        /// entry and code label.
        /// </summary>
        void ChooseSector(string name)
        {
            Assert.True(Named<Entry>("sectortext").Focus());
            Forms.RunUntilIdle();
            Assert.True(Named<Picker>("sector").Choose(name));
            Forms.RunUntilIdle();
        }

        // A real photo file handed to the camera or the gallery.
        static string Photo(int width, int height)
        {
            // A fresh GUID name keeps repeated calls from overwriting each other's file. The
            // folder comes from the environment; if the variable is unset, Path.Combine throws on
            // the null.
            var path = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), Guid.NewGuid() + ".png");
            using var bitmap = new SKBitmap(width, height);
            // A solid fill is enough, since callers check only the format and size, or compare
            // bytes with what the page itself produced.
            bitmap.Erase(SKColors.Orange);
            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// The cast fails if the page set any other kind of image source. The stream is rewound in
        /// case it was already read, which would otherwise yield an empty array.
        /// </summary>
        static byte[] Shown(Image image)
        {
            var stream = ((StreamImageSource)image.Source).Stream();
            stream.Position = 0;
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Only the header is decoded. Both an 800 by 600 gallery photo and a 300 by 900 camera
        /// photo must end up as a 500 by 500 JPEG.
        /// </summary>
        static void AssertJpeg500(byte[] bytes)
        {
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
            Assert.Equal((500, 500), (codec.Info.Width, codec.Info.Height));
        }

        [Fact]
        public void Sample_request_from_the_current_position_with_sector_and_gallery_photo_is_stored_and_Home_shows()
        {
            OpenRequestSample();
            var map = Named<Map>("map");
            // On opening, the map centres and drops a single pin on the GPS fix, and the
            // reverse-geocoded address fills the editor.
            Assert.Equal(Here, map.VisibleRegion.Center);
            Assert.Equal(Here, Assert.Single(map.Pins).Position);
            Assert.Equal(F7, Named<Editor>("Addresstext").Text);

            ChooseSector("F-7");
            // The picker lists every server sector name in store order. Choosing F-7 writes the
            // name into the entry and the sector's code into the label; that 2 is also what the
            // stored order carries.
            Assert.Equal(Server.Store.Sectors.Select(s => s.strName), Named<Picker>("sector").Items);
            Assert.Equal("F-7", Named<Entry>("sectortext").Text);
            Assert.Equal("2", Named<Label>("sectorcode").Text);

            CrossMedia.Current.GalleryPhoto = Photo(800, 600);
            // The action sheet answer is scripted before the tap, and the recorded alert buttons
            // confirm that both photo sources were offered.
            Forms.AnswerActionSheet = a => "Pick From Gallery";
            Tap("Upload Prescription");
            Assert.Equal(new[] { "Take from camera", "Pick From Gallery" }, LastAlert.Buttons);
            var image = Named<Image>("prescImage");
            Assert.True(image.IsVisible);
            var jpeg = Shown(image);
            AssertJpeg500(jpeg);

            // Tapping the photo opens the zoom popup with the same bytes, and tapping the popup's
            // image returns to the request page.
            Assert.True(image.Tap());
            Forms.RunUntilIdle();
            var zoom = Assert.IsType<ImageZoomPopup>(Nav.CurrentPage);
            Assert.Equal(jpeg, Shown(zoom.FindByName<Image>("prescimage")));
            Assert.True(zoom.FindByName<Image>("prescimage").Tap());
            Forms.RunUntilIdle();
            Assert.IsType<RequestSample>(Nav.CurrentPage);

            Type("streettext", "12");
            Type("blocktext", "4");
            Type("Remarkstext", "CBC and LFT");
            Tap("Submit");

            // Submit alerts success and returns to Home. The stored order keeps the remarks,
            // sector code 2, patient code 1001 and exactly the JPEG that was shown.
            Assert.Equal("Order has been sent Successfully", LastAlert.Message);
            Assert.IsType<Home>(Nav.CurrentPage);
            var stored = Assert.Single(Server.Store.RequestOrders);
            Assert.Equal(("CBC and LFT", 2, 1001L), (stored.strRemarks, stored.intSectorCode, stored.intPatientCode));
            // The address is assembled as the sector, then the street and block numbers, then the
            // geocoded text: "F-7" + ", Street No - 12 Block No - 4, " + F7.
            Assert.Equal("F-7, Street No - 12 Block No - 4, " + F7, stored.strAddress);
            Assert.Equal(Here, new Position(stored.dblLatitude, stored.dblLongitude));
            Assert.Equal(jpeg, stored.vbrPrescription);
        }

        [Fact]
        public void Place_search_lists_the_matches_and_the_tapped_place_is_where_the_sample_is_requested()
        {
            OpenRequestSample();
            // Focusing the page's only search bar opens the separate places search page instead of
            // searching in place.
            Assert.True(Screen.Descendants().OfType<SearchBar>().Single().Focus());
            Forms.RunUntilIdle();
            Assert.IsType<PlacesSearch>(Nav.CurrentPage);

            Type("search", "markaz");
            var list = Named<ListView>("MyListView");
            // Each row holds one label with a formatted address. The rows must equal, in store
            // order, every place whose name contains Markaz, so the lower-case query still finds
            // the capitalised names.
            var rows = list.Items.Select(i => list.CellOf(i).Descendants().OfType<Label>().Single().Text).ToList();
            Assert.Equal(Server.Store.Places.Where(p => p.Name.Contains("Markaz")).Select(p => p.FormattedAddress), rows);
            var i8 = Server.Store.Places.Single(p => p.Name == "I-8 Markaz");
            // The row is found by its address text and then tapped, so the test does not depend on
            // the row's index in the store.
            Assert.True(list.Tap(list.Items[rows.IndexOf(i8.FormattedAddress)]));
            Forms.RunUntilIdle();

            Assert.IsType<RequestSample>(Nav.CurrentPage);
            // After the tap the search page is gone, and map centre, pin, address and finally the
            // stored order all carry the chosen place.
            var there = new Position(i8.Lat, i8.Lng);
            Assert.Equal(there, Named<Map>("map").VisibleRegion.Center);
            Assert.Equal(there, Assert.Single(Named<Map>("map").Pins).Position);
            Assert.Equal(i8.FormattedAddress, Named<Editor>("Addresstext").Text);

            ChooseSector("I-8");
            Type("Remarkstext", "Lipid profile");
            Tap("Submit");
            var stored = Assert.Single(Server.Store.RequestOrders);
            Assert.Equal(there, new Position(stored.dblLatitude, stored.dblLongitude));
            Assert.EndsWith(i8.FormattedAddress, stored.strAddress);
        }

        [Fact]
        public void Moving_the_map_fills_the_new_place_address_and_the_request_carries_its_position()
        {
            OpenRequestSample();
            var map = Named<Map>("map");
            var g9 = new Position(33.6940, 73.0290);
            // Gesture wraps the move as a user action. The page then pins the new centre and fills
            // its address.
            Forms.Gesture(() => map.MoveToRegion(MapSpan.FromCenterAndRadius(g9, Distance.FromMeters(50))));
            Forms.RunUntilIdle();
            Assert.Equal(g9, Assert.Single(map.Pins).Position);
            Assert.Equal("Karachi Company, G-9 Markaz, Islamabad, Pakistan", Named<Editor>("Addresstext").Text);

            ChooseSector("G-9");
            Type("Remarkstext", "Sugar fasting");
            Tap("Submit");
            var stored = Assert.Single(Server.Store.RequestOrders);
            Assert.Equal(g9, new Position(stored.dblLatitude, stored.dblLongitude));
        }

        [Fact]
        public void With_a_comma_decimal_locale_the_current_and_the_moved_to_places_are_still_found()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so a coordinate formatted with the current
            // culture would read 33,721 rather than 33.721. Both the opening lookup and the one
            // after the move must still find the right address.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                OpenRequestSample();
                Assert.Equal(F7, Named<Editor>("Addresstext").Text);
                Forms.Gesture(() => Named<Map>("map").MoveToRegion(MapSpan.FromCenterAndRadius(new Position(33.6940, 73.0290), Distance.FromMeters(50))));
                Forms.RunUntilIdle();
                Assert.Equal("Karachi Company, G-9 Markaz, Islamabad, Pakistan", Named<Editor>("Addresstext").Text);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Without_a_GPS_fix_and_with_an_unreadable_gallery_file_the_page_stays_without_position_or_photo()
        {
            // No GPS fix is set here, unlike OpenRequestSample, so the page has no position to
            // pin.
            LogIn();
            Tap("Request Sample");
            Assert.IsType<RequestSample>(Nav.CurrentPage);
            Assert.Empty(Named<Map>("map").Pins);

            CrossMedia.Current.GalleryPhoto = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "note.jpg");
            // A file with a .jpg name but text content. Both the gallery and the camera path must
            // show the generic error and keep the photo hidden.
            File.WriteAllText(CrossMedia.Current.GalleryPhoto, "not an image");
            Forms.AnswerActionSheet = a => "Pick From Gallery";
            Tap("Upload Prescription");
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            Assert.False(Named<Image>("prescImage").IsVisible);
            Assert.IsType<RequestSample>(Nav.CurrentPage);

            CrossMedia.Current.CameraPhoto = CrossMedia.Current.GalleryPhoto;
            Forms.AnswerActionSheet = a => "Take from camera";
            // Clearing the alerts ensures the next LastAlert comes from the camera attempt, not
            // the earlier gallery failure.
            Forms.Alerts.Clear();
            Tap("Upload Prescription");
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            Assert.False(Named<Image>("prescImage").IsVisible);
        }

        [Fact]
        public void Camera_denied_says_Denied_and_a_granted_camera_photo_is_shown_as_JPEG()
        {
            OpenRequestSample();
            CrossMedia.Current.CameraPhoto = Photo(300, 900);
            Forms.AnswerActionSheet = a => "Take from camera";
            // With the camera denied, the page requests the permission, alerts Denied and shows
            // nothing. Once the permission is granted, the same tap shows the photo as a 500 by
            // 500 JPEG.
            CrossPermissions.Current.Set(Permission.Camera, PermissionStatus.Denied);
            Tap("Upload Prescription");
            Assert.Equal("Denied", LastAlert.Title);
            Assert.Contains(Permission.Camera, CrossPermissions.Current.Requested);
            Assert.False(Named<Image>("prescImage").IsVisible);

            CrossPermissions.Current.Set(Permission.Camera, PermissionStatus.Granted);
            Tap("Upload Prescription");
            Assert.True(Named<Image>("prescImage").IsVisible);
            AssertJpeg500(Shown(Named<Image>("prescImage")));
        }

        [Fact]
        public void Pinching_the_prescription_photo_zooms_it_on_the_page_and_in_the_zoom_popup()
        {
            OpenRequestSample();
            CrossMedia.Current.CameraPhoto = Photo(300, 900);
            Forms.AnswerActionSheet = a => "Take from camera";
            Tap("Upload Prescription");
            var photo = Named<Image>("prescImage");
            var centre = new Point(0.5, 0.5);

            // A 2.5 pinch sets scale 2.5. A following 0.2 pinch ends at 1 rather than 2.5 × 0.2 =
            // 0.5, so the scale does not drop below 1. The popup's image then scales on its own to
            // 3.
            Assert.True(photo.Pinch(2.5, centre));
            Assert.Equal(2.5, photo.Scale);
            Assert.True(photo.Pinch(0.2, centre));
            Assert.Equal(1, photo.Scale);

            Assert.True(photo.Tap());
            Forms.RunUntilIdle();
            var zoomed = Named<Image>("prescimage");
            Assert.True(zoomed.Pinch(3, centre));
            Assert.Equal(3, zoomed.Scale);
        }

        /// <summary>
        /// Each row breaks one rule: two-letter remarks, no sector, or a two-character address. The
        /// alert with the matching title must appear, the page must stay, and nothing may be
        /// stored.
        /// </summary>
        [Theory]
        [InlineData("ab", "F-6", null, "Remarks", "Please enter proper Remarks with minimum 3 characters")]
        [InlineData("Urine", null, null, "Sector", "Please select Sector from list")]
        [InlineData("Urine", "F-6", "F6", "Address", "Please write proper Address")]
        public void Send_with_short_remarks_no_sector_or_a_short_address_says_what_is_missing(string remarks, string sector, string address, string title, string message)
        {
            OpenRequestSample();
            // A null sector skips the picker entirely, which is what trips the sector check.
            if (sector != null) ChooseSector(sector);
            if (address != null)
            {
                Forms.Gesture(() => Named<Editor>("Addresstext").Text = ""); // the user erases the found address
                Type("Addresstext", address);
            }
            Type("Remarkstext", remarks);
            Tap("Submit");

            Assert.Equal((title, message), (LastAlert.Title, LastAlert.Message));
            Assert.IsType<RequestSample>(Nav.CurrentPage);
            Assert.Empty(Server.Store.RequestOrders);
        }
    }
}
