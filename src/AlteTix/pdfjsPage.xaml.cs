/*
 * Shows a report PDF from an API endpoint built from an order detail code and a report type code.
 * The constructor stores both codes as strings in shared Setings state, so Handle_Tapped can
 * rebuild the same URL for sharing. On Android the PDF is downloaded, saved through a
 * DependencyService provider, and opened in a bundled pdf.js viewer; on other platforms the web
 * view loads the URL directly.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AlteTix.Helpers;
using Plugin.ShareFile;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pdfjsPage : ContentPage
    {
        /// <summary>
        /// The URL comes from the values the most recent constructor stored in Setings. On Android
        /// a failed share shows an alert, and the finally block closes the top popup either way. On
        /// other platforms there is no catch and no popup close.
        /// </summary>
        private async void Handle_Tapped(object sender, System.EventArgs e)
        {

            if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    await CrossShareFile.Current.ShareRemoteFile(Setings.ApiUrl + "/api/Report/RetrieveFile/"+Setings.intPatientOrderDetailCode+"/"+Setings.intReportTypeCode, "Report.pdf", "");
                }
                catch (Exception)
                {
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
                finally
                {
                    await Navigation.PopPopupAsync();
                }
            }
            else
            {
                await CrossShareFile.Current.ShareRemoteFile(Setings.ApiUrl + "/api/Report/RetrieveFile/"+Setings.intPatientOrderDetailCode+"/"+Setings.intReportTypeCode, "Report.pdf", "");
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
        public pdfjsPage(long intPatientOrderDetailCode, int? intReportTypeCode)
        {
            // The cast throws if MainPage is not a NavigationPage, and it runs before the try
            // block.
            InitializeComponent();
            ((NavigationPage)App.Current.MainPage).BarBackgroundColor = Color.FromHex("#10c3f1");
            ((NavigationPage)App.Current.MainPage).BarTextColor = Color.White;

            // A null intReportTypeCode becomes an empty string, so the URL ends in a slash, as in
            // ".../RetrieveFile/42/".
            Setings.intPatientOrderDetailCode = intPatientOrderDetailCode.ToString();
            Setings.intReportTypeCode = intReportTypeCode.ToString();

            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    string filepath = string.Empty;
                    string url = Setings.ApiUrl + "/api/Report/RetrieveFile/" + intPatientOrderDetailCode + "/" + intReportTypeCode;

                    if (Device.RuntimePlatform == "Android")
                    {
                        var androidProvider = Xamarin.Forms.DependencyService.Get<Interfaces.ILocalFileProvider>();

                        // With no registered provider, the page alerts and returns without setting
                        // a Source.
                        if (androidProvider == null)
                        {
                            DisplayAlert("Error loading PDF", "Computer says no", "Ok");
                            return;
                        }

                        // A new GUID gives each download its own file name.
                        var fileName = Guid.NewGuid().ToString();
                        using (var httpClient = new HttpClient())
                        {
                            // Result blocks the constructor until the download and save finish. A
                            // failure raises an exception that the outer catch handles.
                            var pdfStream = Task.Run(() => httpClient.GetStreamAsync(url)).Result;
                            filepath = Task.Run(() => androidProvider.SaveFileToDisk(pdfStream, $"{fileName}.pdf")).Result;
                        }

                        // The code treats an empty or whitespace path from the provider as a
                        // failed save.
                        if (string.IsNullOrWhiteSpace(filepath))
                        {
                            DisplayAlert("Error loading PDF", "Computer says no", "Ok");
                            return;
                        }
                    }

                    if (Device.RuntimePlatform == "Android")
                    {
                        // The path is URL-encoded because it is passed as the viewer's file query
                        // parameter; for example, "/data/r.pdf" becomes "%2Fdata%2Fr.pdf".
                        PdfView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=" + WebUtility.UrlEncode(filepath);
                    }
                    else
                    {
                        PdfView.Source = url;
                    }
                }
                else
                {
                    PdfView.Source = Setings.ApiUrl + "/api/Report/RetrieveFile/" + intPatientOrderDetailCode +"/"+ intReportTypeCode;

                }

            }
            catch (Exception mm)
            {
                var bnb = mm.Message;
                DisplayAlert("Error loading PDF", "Computer says no", "Ok");
            }
        }
    }
}
