// The host example: the phone's part of AlteTix and no more. It starts the Xamarin.Forms stand-in on this
// thread, points the app's API and geocoding settings at the replacement server (the one at the URL given as
// the first argument, else one started in-process), creates App, runs the main loop and prints the page shown.
using AlteTix.Helpers;
using Xamarin.Forms;

AlteTixApi.ApiServer server = null;
var apiUrl = args.Length > 0 ? args[0] : (server = AlteTixApi.ApiServer.Start()).BaseUrl;

Forms.Init();
Setings.ApiUrl = apiUrl;
Setings.MapsUrl = apiUrl;
var app = new AlteTix.App();
Forms.RunUntilIdle();

var page = ((NavigationPage)app.MainPage).CurrentPage;
Console.WriteLine($"{page.GetType().Name} ({apiUrl})");
foreach (var label in page.Descendants().OfType<Label>().Where(l => l.CanInteract && !string.IsNullOrEmpty(l.Text)))
    Console.WriteLine("  " + label.Text);
server?.Dispose();
