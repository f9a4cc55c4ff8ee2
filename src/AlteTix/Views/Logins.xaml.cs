/*
 * Login screen for a Xamarin.Forms app. The constructor stores the device's Firebase push token in
 * Setings, keeping the Android or iOS slot current as the token refreshes. OnAppearing goes
 * straight to Home whenever an access token is already stored. Handle_Tapped posts the entered
 * credentials to the API's /Token endpoint, copies the returned profile fields into Setings and
 * opens Home when a token comes back. Handle_Tapped_1 opens the ForgotPassword page.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using AlteTix.Helpers;
using Plugin.Connectivity;
using AlteTix.Model;
using System.Net;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Logins : ContentPage
    {
        private async void Handle_Tapped_1(object sender, EventArgs e)
        {
          await Navigation.PushAsync(new ForgotPassword());

        }
        tblPatient users = new tblPatient();
        public Logins()
        {
            InitializeComponent();
            // Any platform other than Android, iOS included, falls to the else branch and writes
            // IOSToken.
            if (Device.RuntimePlatform == "Android")
            {
                // Refreshed tokens arrive through this handler and are written on the main thread.
                // The line after the subscription stores the current token at once, using "" when
                // none exists yet.
                CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        Setings.AndroidToken = p.Token ?? "";

                    });
                };
                Setings.AndroidToken = CrossFirebasePushNotification.Current.Token ?? "";
            }
            else
            {
                CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        Setings.IOSToken = p.Token ?? "";
                    });
                };

                Setings.IOSToken = CrossFirebasePushNotification.Current.Token ?? "";
            }
          


          
            // Only iOS shows the navigation bar on this page.
            if (Device.RuntimePlatform == "iOS")
                NavigationPage.SetHasNavigationBar(this, true);
            else
                NavigationPage.SetHasNavigationBar(this, false);
        } 

         
        protected override void OnAppearing()
        {
           
            // A stored access token counts as a live session, so Home is pushed without showing
            // the form. The push is not awaited.
            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                Navigation.PushAsync(new Home());
            }
            base.OnAppearing();
        }














        private async void Handle_Tapped(object sender, EventArgs e)
        {

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        // The check runs before the button is disabled, so returning here leaves
                        // the button enabled; the finally block re-enables it anyway.
                        if (string.IsNullOrEmpty(EntryUsername.Text) || string.IsNullOrEmpty(EntryPassword.Text))
                    {
                       await DisplayAlert("", "Please provide the required information", "Ok", "");
                       return;
                    }
                     loginbtn.IsEnabled = false;
                    activity.IsVisible = true;
                    activity.IsRunning = true;

                    // These form fields make an OAuth2 resource-owner password grant, sent
                    // form-urlencoded to ApiUrl + "/Token".
                    List<KeyValuePair<string, string>> kvp = new List<KeyValuePair<string, string>>();
                    kvp.Add(new KeyValuePair<string, string>("username", EntryUsername.Text));
                    kvp.Add(new KeyValuePair<string, string>("password", EntryPassword.Text));
                    kvp.Add(new KeyValuePair<string, string>("grant_type", "password"));
                        HttpRequestMessage request = new HttpRequestMessage(method: HttpMethod.Post, Setings.ApiUrl + "/Token");
                    request.Content = new FormUrlEncodedContent(kvp);
                    HttpClient client = new HttpClient();
                    var out1 = await client.SendAsync(request);
                    var response = await out1.Content.ReadAsStringAsync();
                    // JObject.Value<string> returns null for a missing key, so an error response
                    // sets AccessToken and the other string fields to null.
                    dynamic res = JsonConvert.DeserializeObject<dynamic>(response);
                    JObject jobject = res;
                    Setings.AccessToken = jobject.Value<string>("access_token");
                    Setings.DisplayName = jobject.Value<string>("displayname");
                    Setings.userid = jobject.Value<string>("userid");
                    Setings.Mobile = jobject.Value<string>("mobile");
                    // The mobile string is parsed as an unsigned number and reformatted with a
                    // hyphen. For example, "3001234567" becomes "300-1234567". A non-numeric value
                    // throws and ends in the catch below.
                    Setings.Mobile = String.Format("{0:###-#######}", Convert.ToUInt64(jobject.Value<string>("mobile")));
                    Setings.mrno = jobject.Value<string>("mrno");
                    Setings.fathername = jobject.Value<string>("fathername");
                    Setings.husbandname = jobject.Value<string>("husbandname");
                    // The date of birth is stored as text, for example "05-03-1990" for 5 March
                    // 1990.
                    Setings.dob = jobject.Value<DateTime>("dob").ToString("dd-MM-yyyy");
                    Setings.cnic = jobject.Value<string>("cnic");
                    Setings.address = jobject.Value<string>("address");
                    Setings.email = jobject.Value<string>("email");
                    string Error = jobject.Value<string>("error_description");
                    // The credential alert appears only when error_description matches this exact
                    // text. Any other failure leaves AccessToken null and reaches the generic
                    // alert below.
                    if (Error == "The user name or password is incorrect.")
                    {

                        await DisplayAlert("Loign Failed", "The user name or password is incorrect.", "Ok");
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                        return;
                    }
                    if (Setings.AccessToken != null)
                    {
                       // Home is pushed before the spinner is hidden; the finally block also
                       // resets it.
                       await Navigation.PushAsync(new Home());
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }

                    else
                    {
                        await DisplayAlert("Login failed", "Something went wrong, kindly try again", "Ok", "Cancel");
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }
                    }

                    catch (Exception ex)
                    {
                        string j = ex.Message;
                        await DisplayAlert("Login failed", "Something went wrong, kindly try again", "Ok", "Cancel");
                        return;

                    }
                    finally
                    {
                        // This block runs after every path through the inner try, including the
                        // returns, so the spinner is hidden and the login button re-enabled.
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                        loginbtn.IsEnabled = true;
                    }
                }
                else
                {
                    // The connectivity check comes first, so no request is made while offline.
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                    activity.IsVisible = false;
                    activity.IsRunning = false;

                }
            }
            catch (WebException Ex)
            {
                string j = Ex.Message;

                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                return;
            }


        }
    }
}
