/*
 * Home screen of the app. Its constructor reads the push-notification token for the current
 * platform into Setings and sends it to the API through UpdateUsertoken. It then shows or hides
 * the account controls depending on whether Setings.AccessToken is non-empty, binds the carousel
 * and starts a timer that advances it. The tap handlers push other pages; the request-sample,
 * appointment, report and profile handlers send logged-out users to MainLogin instead.
 */
using CarouselView.FormsPlugin.Abstractions;
using AlteTix.Model;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using AlteTix.Helpers;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Newtonsoft.Json;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {

        private async void Handle_Tapped_1(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChangePassword());
        }
        /// <summary>
        /// Returning true stops the default back navigation; the alert result is read in a
        /// continuation, and answering Yes kills the current process.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No").ContinueWith(task => { if (task.Result) { System.Diagnostics.Process.GetCurrentProcess().Kill(); } });
            return true;

        }
        /// <summary>
        /// Number of carousel items, used by the timer to wrap back to the first slide; the
        /// constructor overwrites this starting value with the real count.
        /// </summary>
        int itemcount = 4;
        private async void Handle_Tapped_2(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserAppointments());
        }
        /// <summary>
        /// One instance is shared by every call to UpdateUsertoken; each call sets the token and
        /// patient code before serializing it.
        /// </summary>
        tblPatientDetail tblPatientDetail = new tblPatientDetail();
        /// <summary>
        /// Copies the platform's token and the user id into tblPatientDetail, serializes it to JSON
        /// and PUTs it to the matching endpoint. The response is not inspected, and any exception
        /// is caught and only its message kept.
        /// </summary>
        public async void UpdateUsertoken()
        {

            // Any platform other than Android takes the iOS branch and endpoint.
            if (Device.RuntimePlatform == "Android")
            {
                try
                {

                    // Update device token

                    tblPatientDetail.strAndroidToken = Setings.AndroidToken;

                    tblPatientDetail.intPatientCode = Convert.ToInt32(Setings.userid);
                    using HttpClient hcUpdate = new HttpClient();

                    HttpContent contentUpdate = new StringContent(JsonConvert.SerializeObject(tblPatientDetail));

                    // Marks the body as JSON, since StringContent otherwise defaults to
                    // text/plain.
                    contentUpdate.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    HttpResponseMessage hrmUpdate = await hcUpdate.PutAsync(Setings.ApiUrl + "/api/UpdatePatientAndroidToken", contentUpdate);

                }
                catch (Exception ex)
                {
                    var errorMsg = ex.Message;
                }
            }
            else
            {
                try
                {

                    // Update device token

                    tblPatientDetail.strIOSToken = Setings.IOSToken;

                    tblPatientDetail.intPatientCode = Convert.ToInt32(Setings.userid);
                    using HttpClient hcUpdate = new HttpClient();

                    HttpContent contentUpdate = new StringContent(JsonConvert.SerializeObject(tblPatientDetail));

                    contentUpdate.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    HttpResponseMessage hrmUpdate = await hcUpdate.PutAsync(Setings.ApiUrl + "/api/UpdatePatientIOSToken", contentUpdate);

                }
                catch (Exception ex)
                {
                    var errorMsg = ex.Message;
                }
            }
        }

        /// <summary>
        /// The order matters: the token must be stored in Setings before UpdateUsertoken runs,
        /// because that method reads it from there. The refresh handlers only update Setings and do
        /// not send the new token to the API.
        /// </summary>
        public Home()
        {
            InitializeComponent();
            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                    {
                        // Runs the assignment on the UI thread.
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
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
            }

            // Not awaited, so the constructor goes on building the page while the request runs.
            UpdateUsertoken();

            // Login state is judged only by a non-empty access token.
            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                username.IsVisible = true;
                username.Text = "Hi, " + Setings.DisplayName;
                logout.IsVisible = true;
                changepasswordstck.IsVisible = true;

                userappointmentstck.IsVisible = true;
                // Logged-in layout uses a 230 height on iOS and 210 elsewhere; logged out it is
                // 150.
                if (Device.RuntimePlatform == "iOS")
                {
                    CarouselZoos.HeightRequest = 230;
                }
                else
                {
                    CarouselZoos.HeightRequest = 210;
                }
            }
            else
            {
                CarouselZoos.HeightRequest = 150;

                changepasswordstck.IsVisible = false;

                userappointmentstck.IsVisible = false;
                username.IsVisible = false;
                logout.IsVisible = false;

                // With username and logout hidden, the mail control is pushed to the end of its
                // row.
                mail.HorizontalOptions = LayoutOptions.EndAndExpand;
            }


            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new MonkeysViewModel();

            // A second view-model instance is created just to count its Zoos for the timer's
            // wrap-around.
            itemcount = new MonkeysViewModel().Zoos.Count;

            // Every 3 seconds the carousel moves one slide forward. With 4 items, positions go 0,
            // 1, 2, 3; at 3, 3 + 1 equals 4, so it resets to 0. Returning true keeps the timer
            // repeating.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (CarouselZoos.Position + 1 != itemcount)
                {
                    CarouselZoos.Position = CarouselZoos.Position + 1;
                }
                else
                {
                    CarouselZoos.Position = 0;
                }

                return true;
            });
        }

        private async void Handle_Tapped_3(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContactUs());

        }

        /// <summary>
        /// Logged-in users go to RequestSample; others are sent to MainLogin instead.
        /// </summary>
        private async void Handle_Tapped_8(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                await Navigation.PushAsync(new RequestSample());
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }

        }

        /// <summary>
        /// Same login check as the other gated tiles, leading to DoctoreAppointment.
        /// </summary>
        private async void Handle_Tapped_7(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                await Navigation.PushAsync(new DoctoreAppointment());
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }

        }

        /// <summary>
        /// On confirmation, clears the token, user id and display name, then pushes a fresh Home.
        /// That page's constructor finds an empty token and builds the logged-out layout; it is
        /// pushed on top of the existing stack.
        /// </summary>
        private async void Handle_Tapped(object sender, EventArgs e)
        {


            if (await DisplayAlert("Logout", "Are you sure you want to logout?", "Yes", "No") == true)
            {
                Setings.AccessToken = null;
                Setings.userid = null;
                Setings.DisplayName = null;

                await Navigation.PushAsync(new Home());
            }
        }


        private async void Handle_Tapped_5(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Doctors());
        }

        /// <summary>
        /// Report is available only with an access token.
        /// </summary>
        private async void Handle_Tapped_6(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                await Navigation.PushAsync(new Report());
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }
        }

        private async void Handle_Tapped_4(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                await Navigation.PushAsync(new Profile());
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }
        }

        /// <summary>
        /// Does nothing beyond the base behaviour; the token and layout are set up in the
        /// constructor, not each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Opens UserOrders without checking the access token.
        /// </summary>
        private async void Handle_Tapped_9(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserOrders());
        }
    }
}
