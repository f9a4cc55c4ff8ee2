/*
 * A Xamarin.Forms page where the signed-in user sets a new password, with a side menu list for
 * moving to other pages. Tapping a menu item pushes the page whose label matches the item's name.
 * The button handler checks both entries in turn and, only when the device reports a connection,
 * sends the new password and the user id from Setings as JSON in a PUT to the UpdatePassword
 * endpoint. The busy indicator and the button are switched around that request and reset in
 * finally.
 */
using Newtonsoft.Json;
using AlteTix.Helpers;
using AlteTix.Model;
using Syncfusion.ListView.XForms;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassword : ContentPage
    {
     
        string usenewpassword, useconfirmpassword;
        /// <summary>
        /// A single instance is reused across clicks, and each submit overwrites its three fields
        /// before serializing it.
        /// </summary>
        tblPatient tbluser = new tblPatient();
        
        public ChangePassword()
        {
            InitializeComponent();
            // Handle_ItemTapped casts each tapped item to menu, so the bound items must be of that
            // type or the cast throws.
            this.BindingContext = new MenuViewModel();
        }
        private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var item = (menu)e.ItemData;
            // Names are compared exactly and case-sensitively, and a name matching no branch does
            // nothing.
            if (item.name == "Home")

            {

                await Navigation.PushAsync(new Views.Home());

            }
            else if (item.name == "Appointments")

            {

                await Navigation.PushAsync(new Views.DoctoreAppointment());

            }
            else if (item.name == "Reports")

            {

                await Navigation.PushAsync(new Views.Report());
                       
            }
            else if (item.name == "Doctors")

            {

                await Navigation.PushAsync(new Views.Doctors());

            }
            else if (item.name == "Contact Us")

            {

                await Navigation.PushAsync(new Views.ContactUs());

            }
            else if (item.name == "Profile")

            {

                await Navigation.PushAsync(new Views.Profile());

            }
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            usenewpassword = newpassword.Text;
            useconfirmpassword = confirmpassword.Text;
            // The null test comes first so Length is never read on null; for example, "abc" (3
            // characters) is rejected and "abcd" is accepted. Only the first failing check shows
            // an alert.
            if (usenewpassword == null || usenewpassword.Length < 4)
            {
                await DisplayAlert("New Password","Please enter minimum 4 characters","Ok");
            }
            else if (useconfirmpassword == null || useconfirmpassword.Length < 4)
            {
                await DisplayAlert("Confirm Password", "Please enter minimum 4 characters", "Ok");
            }
            else if (usenewpassword != useconfirmpassword)               
            {
                await DisplayAlert("Password mismatch", "Please make sure new password and confirm password are same", "Ok");

            }
            else
            {
                // When offline, nothing is sent and no alert is shown.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                       
                        // Disabling the button blocks a second submit while the request is in
                        // flight.
                        billingbtn.IsEnabled = false;
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        tbluser.strPassword = usenewpassword;
                        // If Setings.userid cannot be converted, Convert.ToInt64 throws an
                        // exception that neither catch clause matches, though finally still
                        // restores the controls.
                        tbluser.intPatientCode = Convert.ToInt64(Setings.userid);
                        tbluser.intCompanyCode = 1;
                        var client1 = new HttpClient();
                        var content = new StringContent(JsonConvert.SerializeObject(tbluser));
                        // StringContent defaults to text/plain, so the media type is replaced for
                        // the server to read JSON.
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        var result = await client1.PutAsync(Setings.ApiUrl + "/api/UpdatePassword", content);
                        // A non-2xx status throws HttpRequestException, so the success alert
                        // appears only after a 2xx reply.
                        result.EnsureSuccessStatusCode();
                        await DisplayAlert("Message", "Password updated successfully", "Ok");
                        await Navigation.PushAsync(new Views.Home());
                    }
                    catch (WebException webex)
                    {
                        var message = webex.Message;
                        await DisplayAlert("Message","Password not updated","Ok");
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException)
                    {
                        await DisplayAlert("Message","Password not updated","Ok");
                    }
                    finally
                    {
                      
                        activity.IsRunning = false;
                        activity.IsVisible = false;
                        billingbtn.IsEnabled = true;
                    }
                }
            }
        }
    }
}
