using AlteTix;
using AlteTix.Helpers;
using AlteTixApi;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AlteTix.Tests
{
    // Each test: a fresh replacement server in-process, a fresh phone (settings, data folder, devices), and App
    // started on the stand-in host as the phone starts it. Tests drive it through the user's gestures.
    public abstract class AppTest : IDisposable
    {
        protected readonly ApiServer Server;
        protected readonly App App;
        readonly string _phone;

        protected AppTest()
        {
            // The plugins are static singletons shared by every test, so each one is reset here.
            // This is also why test parallelization is off for the assembly.
            _phone = Directory.CreateTempSubdirectory("alte-tix-phone").FullName;
            // On Linux, .NET places the local application data folder under XDG_DATA_HOME, so the
            // app's files land in this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _phone);
            CrossSettings.Folder = Path.Combine(_phone, "settings");
            Plugin.ShareFile.CrossShareFile.Folder = Path.Combine(_phone, "shared");
            CrossPermissions.Current.Reset();
            CrossMedia.Current.CameraPhoto = CrossMedia.Current.GalleryPhoto = null;
            CrossGeolocator.Current.Position = null;
            Xamarin.Essentials.Geocoding.Placemarks = Array.Empty<Xamarin.Essentials.Placemark>();
            CrossMessaging.Current.PhoneDialer.Clear();
            CrossFirebasePushNotification.Current.ClearHandlers();
            while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
            // The server and the URLs must be set before App is built, so its first requests reach
            // this test's server.
            Server = ApiServer.Start();
            Forms.Init();
            Setings.ApiUrl = Server.BaseUrl;
            Setings.MapsUrl = Server.BaseUrl;
            App = new App();
            // Lets startup work finish before the first gesture.
            Forms.RunUntilIdle();
        }

        protected NavigationPage Nav => (NavigationPage)App.MainPage;

        // What the user sees: the top popup if one is shown, else the top page.
        protected Page Screen => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Nav.CurrentPage;

        /// <summary>
        /// Searches only what is shown, so a name on a page beneath a popup is not found.
        /// </summary>
        protected T Named<T>(string name) => Screen.FindByName<T>(name);

        /// <summary>
        /// Null when no alert has been raised.
        /// </summary>
        protected Alert LastAlert => Forms.Alerts.LastOrDefault();

        // Taps what shows this text on the screen and lets the app run.
        protected void Tap(string text)
        {
            var element = Screen.FindByText(text) ?? throw new InvalidOperationException($"No \"{text}\" on {Screen.GetType().Name}");
            // Buttons are clicked and other views are tapped. An element that is not a View throws
            // here.
            var done = element is Button b ? b.Click() : ((View)element).Tap();
            Assert.True(done, $"\"{text}\" cannot be tapped");
            Forms.RunUntilIdle();
        }

        protected void Click(Button button) { Assert.True(button.Click()); Forms.RunUntilIdle(); }

        protected void Type(string entryName, string text)
        {
            Assert.True(Named<InputView>(entryName).Type(text), entryName + " cannot be typed into");
            Forms.RunUntilIdle();
        }

        // While true, the hospital's server answers every request with an error status (404).
        protected void ServerFails(bool fails) => Setings.ApiUrl = Server.BaseUrl + (fails ? "/down" : "");

        /// <summary>
        /// Applies to every later alert until it is set again.
        /// </summary>
        protected void Answer(bool accept) => Forms.AnswerAlert = a => accept;

        // Logs in through the app: Home (guest) -> a tile that needs login -> MainLogin -> Logins.
        protected void LogIn(string mrNo = "200101", string password = "ali12345")
        {
            Tap("Profile");
            Tap("Login");
            Type("EntryUsername", mrNo);
            Type("EntryPassword", password);
            Assert.True(Named<Image>("loginbtn").Tap());
            Forms.RunUntilIdle();
        }

        public void Dispose()
        {
            // Resets the host so that no page or alert carries over, then removes the phone
            // folder. A file still held open is left behind rather than failing the test.
            Forms.Init();
            Server.Dispose();
            try { Directory.Delete(_phone, true); } catch (IOException) { }
        }
    }
}
