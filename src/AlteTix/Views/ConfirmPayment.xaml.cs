/*
 * Shows a payment-confirmation page that loads the last order from the API and puts it in a label,
 * while blocking back navigation so that a tap is the only way to the Home page. Loading starts
 * from the constructor and runs asynchronously, with a busy indicator shown during the request.
 * Failures and a missing connection are reported through alerts.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPayment : ContentPage
    {

        public ConfirmPayment()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            NavigationPage.SetHasNavigationBar(this, false);
            // OnGetList is async void, so the constructor returns before the request finishes.
            OnGetList();
        }
        protected async void OnGetList()
        {
            try
            {
                // Connectivity is checked first, so no request is made while offline.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {

                    try
                    {
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        var httpClient = new HttpClient();
                        var res = await httpClient.GetStringAsync(Helpers.Setings.ApiUrl + "/api/GetLastOrder");

                        var readings = JsonConvert.DeserializeObject<dynamic>(res);
                       
                                confirmpayment.Text = readings;


                    }
                    catch (Exception ex)
                    {
                        var response = ex.Message;
                        await DisplayAlert("Alert", ex.Message, "Okay", "Cancel");
                    }
                    finally
                    {
                        // Running in finally hides the indicator after both success and error
                        // alerts.
                        activity.IsRunning = false;
                        activity.IsVisible = false;
                    }

                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "ok");
                }

            }
            catch (WebException webex)
            {
                var response = webex.Message;
                await DisplayAlert("Message", webex.Message, "ok");

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it does nothing here.
            return true;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The call is not awaited, and Home is pushed on top of this page.
            Navigation.PushAsync(new Home());
        }
    }
}
