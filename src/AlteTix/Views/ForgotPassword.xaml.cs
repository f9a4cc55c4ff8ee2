/*
 * Lets a user request a password reset by entering a medical record number. Tapping the button
 * shows a spinner and posts the number as form data to the ForgotPasswords endpoint. It then
 * either shows a success alert and opens Home, or shows a not-found or error alert. The
 * constructor styles the app's navigation bar.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlteTix;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        /// <summary>
        /// Because this handler is async void, the try/catch turns every failure into an alert
        /// rather than an unobserved exception.
        /// </summary>
        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                activity.IsRunning = true;
                activity.IsVisible = true;
                List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();

                keyValues.Add(new KeyValuePair<string, string>("intMrNo", Mrno.Text));
                keyValues.Add(new KeyValuePair<string, string>("Message", "Test Message"));

                var request = new HttpRequestMessage(HttpMethod.Post, Helpers.Setings.ApiUrl + "/api/ForgotPasswords");

                request.Content = new FormUrlEncodedContent(keyValues);

                var client = new HttpClient();

                var postdata = await client.SendAsync(request);
                // A non-success HTTP status throws here, so it reaches the generic error alert.
                postdata.EnsureSuccessStatusCode();

                var replyString = await postdata.Content.ReadAsStringAsync();

                // Only a reply that exactly matches this JSON text counts as not found. Any other
                // body, even one with different spacing, is treated as a success.
                if (replyString != "{\"Message\":\"unsuccessful\",\"username\":null,\"password\":null}")
                {

                    await DisplayAlert("Password Recovered", "We have sent you an sms with new password", "Ok");
                    await Navigation.PushAsync(new Home());

                }

                else
                {
                    await DisplayAlert("Not Found", "Medical Record not found. Please try again", "Ok");
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
            }
            finally
            {
                // Runs on every path, so the spinner is hidden even after an exception.
                activity.IsRunning = false;
                activity.IsVisible = false;
            }




        }


        public ForgotPassword()
        {
            // Builds the XAML controls (activity, Mrno). The next lines assume MainPage is a
            // NavigationPage; otherwise the cast gives null and setting the colour throws.
            InitializeComponent();
            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#01afe1");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.White;




        }
    }
}
