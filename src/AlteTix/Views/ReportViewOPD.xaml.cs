/*
 * Shows a bill report PDF from the OpdBillReport API and lets the user share it. The constructor
 * stores the bill code in the static Helpers.Setings.intOpdBillCode, which OnAppearing and the tap
 * handler then append to ApiUrl, so it must be set before either runs. OnAppearing downloads the
 * PDF through the IDownloader dependency service and loads it into the viewer; the tap handler
 * secures storage permission and shares the remote file.
 */
using AlteTix.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.ShareFile;
using System.Net;
using Xamarin.Forms.Xaml;
using System.IO;


namespace AlteTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportViewOPD : ContentPage
    {
       Stream documenStream;
        string documentsPath;
        string localPath;
        /// <summary>
        /// The bill code is stored as a string; for example 5678 later yields ApiUrl +
        /// "/api/OpdBillReport/5678".
        /// </summary>
        public ReportViewOPD (long? intOpdbill)
		{
			InitializeComponent ();
            Helpers.Setings.intOpdBillCode = intOpdbill.ToString();

        }
        /// <summary>
        /// Returns an open WebClient read stream that the caller must dispose; a malformed URL
        /// throws from the Uri constructor.
        /// </summary>
        public Stream DownloadPdfStream(string URL, string documentName)
        {
            WebClient webClient = new WebClient();
            Uri url = new Uri(URL);
            return webClient.OpenRead(url);
        }
  
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {

                activity.IsRunning = true;
                activity.IsVisible = true;

                // Releases the stream from any earlier appearance before a new download replaces
                // it.
                documenStream?.Dispose();
                // The downloader returns a Stream directly rather than a Task, so the download
                // completes before LoadDocument runs.
                documenStream = DependencyService.Get<IDownloader>().DownloadPdfStream(Helpers.Setings.ApiUrl + "/api/OpdBillReport/" + Helpers.Setings.intOpdBillCode, "Report");
                web.Toolbar.Enabled = true;
                web.LoadDocument(documenStream);
                activity.IsRunning = false;
                activity.IsVisible = false;
            }
            catch (Exception ex)
            {
                string Message = ex.Message;
                activity.IsRunning = false;
                activity.IsVisible = false;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        async void Handle_Tapped(object sender,EventArgs e)
        {
            
            try
            {
                activity.IsRunning = true;
                activity.IsVisible = true;
                // The permission request runs only when the check does not already report Granted,
                // and its result replaces the checked status.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    status = results[Permission.Storage];
                }

                if (status == PermissionStatus.Granted)
                {
                    await CrossShareFile.Current.ShareRemoteFile(Helpers.Setings.ApiUrl + "/api/OpdBillReport/" + Helpers.Setings.intOpdBillCode, "Report.pdf", "");
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Denied", "Can not continue, try again please.", "Ok");

                }
            }
            catch (Exception ex)
            {
                string Message = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
            finally
            {
                // Hides the indicator whether sharing succeeded, was denied or threw.
                activity.IsRunning = false;
                activity.IsVisible = false;
            }

        }


    }
}
