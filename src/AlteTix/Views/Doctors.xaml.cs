/*
 * Shows a searchable list of consultants loaded from the web API, together with a side menu and
 * call and profile shortcuts. The constructor starts the download, and the download fills the
 * consultantList field, which the search box later filters. Tapping a consultant opens appointment
 * booking for signed-in users whose consultant takes appointments, and opens the login page
 * otherwise. Menu taps push a page chosen by the item's name.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using AlteTix.Model;
using Plugin.Connectivity;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Syncfusion.ListView.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Doctors : ContentPage
    {
        private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

            // Each name is matched exactly and case-sensitively, so an item with any other name
            // opens no page.
            var Item = (menu)e.ItemData;
            if (Item.name == "Home")
            {

                await Navigation.PushAsync(new Home());
            }

            if (Item.name == "Reports")
            {
                await Navigation.PushAsync(new Report());
            }
            if (Item.name == "Appointments")
            {
                await Navigation.PushAsync(new DoctoreAppointment());
            }
            if (Item.name == "Contact Us")
            {
                await Navigation.PushAsync(new ContactUs());
            }
            if (Item.name == "Profile")
            {
                await Navigation.PushAsync(new Profile());
            }
        }
        /// <summary>
        /// Holds the unsorted list as deserialized, which the search filter reads; it stays empty
        /// until the download finishes.
        /// </summary>
        List<procConsultantListForMobileAPI_Result> consultantList = new List<procConsultantListForMobileAPI_Result>();
        public Doctors()
        {
            InitializeComponent();

            this.BindingContext = this;
            BindingContext = new MenuViewModel();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
            // An empty token hides the stckvisible panel.
            if (Helpers.Setings.AccessToken == "")
            {
                stckvisible.IsVisible = false;
            }
            // The method is async void and is not awaited, so the constructor returns before any
            // data arrives.
            OnGetConsultantList();
          
        }
        private async void Handle_Tapped(object sender, EventArgs e)
        {
            // No call is attempted on devices that report they cannot dial.
            var phoneDialer = CrossMessaging.Current.PhoneDialer;
            if (phoneDialer.CanMakePhoneCall)
                phoneDialer.MakePhoneCall("(000)5550100");
        }

        private async void Handle_ItemTapped_1(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // A null or empty token sends the user to login instead of booking.
            if (!string.IsNullOrEmpty(Helpers.Setings.AccessToken))
            {
                var Item = (procConsultantListForMobileAPI_Result)e.Item;
                // Consultants that do not take appointments only get an alert, and no booking page
                // opens.
                if (Item.bolIsAppointmentRequired == false)
                {
                    await DisplayAlert("Alert", "This consultant servce First come first serve", "Ok");
                }
                else
                {
                    // The booking page receives the consultant's code, name, qualification,
                    // speciality and picture.
                    await Navigation.PushAsync(new Appointment(Item.intConsultantCode, Item.strFullName, Item.strQualification, Item.strSpecialityName, Item.vbrPicutre));

                }
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }
        }

        private async void Handle_Tapped_2(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DoctorProfile());
        }
        protected async void OnGetConsultantList()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        activity.IsVisible = true;
                        activity.IsRunning = true;
                        HttpClient client = new HttpClient();

                        // Sends a GET to the configured base URL followed by /api/GetConsultants.
                        var content = await client.GetStringAsync(Helpers.Setings.ApiUrl + "/api/GetConsultants");

                        // Replaces the field, so later searches filter the freshly loaded data.
                        consultantList = JsonConvert.DeserializeObject<List<procConsultantListForMobileAPI_Result>>(content);
                        ObservableCollection<procConsultantListForMobileAPI_Result> ConsultantList = new ObservableCollection<procConsultantListForMobileAPI_Result>(consultantList);
                        // The list is shown sorted by full name, while the field keeps the API's
                        // order.
                        MyListView.ItemsSource = (from x in ConsultantList
                                                  orderby x.strFullName
                                                  select x).ToList();

                    }
                    catch (Exception ex)
                    {
                        var m = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                    }
                    finally
                    {
                        // Runs whether the request succeeded or failed, so the spinner never stays
                        // visible.
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }
                }
                else
                {
                    // Without a connection no request is made and the list keeps its previous
                    // contents.
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }
            catch (WebException ex)
            {
                var m = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }

        }

        private void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // reset the source to the original items collection
                MyListView.ItemsSource = consultantList;
                // Clearing the search shows consultants in the API's order, not the name order
                // used at load. The height allows 100 units per row, so 7 consultants give 700.
                MyListView.HeightRequest = consultantList.Count * 100 / 1;
            }
            else
            {
                // A consultant matches when the text appears in the name or the speciality,
                // compared in both lower and upper case. For example, typing "card" matches a
                // speciality of "Cardiology".
                MyListView.ItemsSource = consultantList.Where(x => x.strFullName.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())
                || x.strFullName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())
                || x.strSpecialityName.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())
                || x.strSpecialityName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())
                               );
                // The filter result is re-counted to size the list at 100 units per matching row.
                MyListView.HeightRequest = MyListView.ItemsSource.Cast<object>().Count() * 100 / 1;
            }
        }
    }
}
