/*
 * Loads the signed-in user's appointments from a web API and shows them in a list on this page,
 * and sends menu taps to other pages. The constructor starts the fetch with the stored user id.
 * The fetch returns a JSON list, which is turned into objects and rebuilt with four copied fields.
 * The result is bound to MyListView, or a message label is shown when there are none. Two tap
 * handlers each map a menu item's name to a page to push.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using AlteTix.Model;
using AlteTix.Helpers;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using System.Net;

using Xamarin.Forms;

namespace AlteTix.Views
{
    public partial class UserAppointments : ContentPage
    {
        
        /// <summary>
        /// Backing list for MyListView; each fetch replaces it with the parsed response and then
        /// refills it with trimmed copies.
        /// </summary>
        List<procGetPatientAppointmentsAPI_Result> userAppointments = new List<procGetPatientAppointmentsAPI_Result>();
        public UserAppointments()
        {
            InitializeComponent();

            // GetUserAppointments is async void and is not awaited, so the constructor goes on at
            // its first await; the list fills in later, after BindingContext is set.
            GetUserAppointments(Setings.userid);

            this.BindingContext = new MenuViewModel();
        }
        /// <summary>
        /// Casts the tapped item to menu and pushes the page whose name matches; a name with no
        /// branch does nothing.
        /// </summary>
        private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

            menu p = (menu)e.ItemData;
            if (p.name == "Home")
            {
                await Navigation.PushAsync(new Home());
            }
            else if (p.name == "Appointments")
            {
                await Navigation.PushAsync(new DoctoreAppointment());
            }
            else if (p.name == "Reports")
            {
                await Navigation.PushAsync(new Report());
            }
            else if (p.name == "Doctors")
            {
                await Navigation.PushAsync(new Doctors());
            }

            else if (p.name == "Contact Us")
            {
                await Navigation.PushAsync(new ContactUs());
            }

            else if (p.name == "Profile")
            {
                await Navigation.PushAsync(new Profile());
            }
        }
        /// <summary>
        /// Like Handle_ItemTapped, but it matches "Report" instead of "Reports" and has no
        /// "Appointments" branch.
        /// </summary>
        private async void Handle_ItemTapped_3(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            menu p = (menu)e.ItemData;
            if (p.name == "Home")
            {
                await Navigation.PushAsync(new Home());
            }
            else if (p.name == "Report")
            {
                await Navigation.PushAsync(new Report());

            }
            else if (p.name == "Doctors")
            {
                await Navigation.PushAsync(new Doctors());

            }

            else if (p.name == "Contact Us")
            {
                await Navigation.PushAsync(new ContactUs());

            }

            else if (p.name == "Profile")
            {
                await Navigation.PushAsync(new Profile());

            }
        }
        /// <summary>
        /// With no connection it only shows an alert; otherwise a spinner runs during the request
        /// and is hidden afterwards whatever the outcome.
        /// </summary>
        protected async void GetUserAppointments(string userid)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        activity.IsVisible = true;
                        activity.IsRunning = true;
                        using HttpClient client = new HttpClient();

                        // For example, user id "42" gives ApiUrl + "/api/GetAppointments/42".
                        var uri = new Uri(Setings.ApiUrl + "/api/GetAppointments/" + userid);

                        var response = await client.GetStringAsync(uri);
                        userAppointments = Newtonsoft.Json.JsonConvert.DeserializeObject<List<procGetPatientAppointmentsAPI_Result>>(response);
                        // The items are copied into this collection first because userAppointments
                        // is cleared on the next line, and the loop reads from the copy.
                        var appointments = new ObservableCollection<procGetPatientAppointmentsAPI_Result>(userAppointments);
                        userAppointments.Clear();
                        foreach (var item in appointments)
                        {
                            // Only the time, detail, date and display name are carried over; other
                            // properties keep their defaults.
                            var appointment = new procGetPatientAppointmentsAPI_Result();
                            appointment.tmAppointmentFrom = item.tmAppointmentFrom;
                            appointment.strDetail = item.strDetail;
                            appointment.dtAppointment = item.dtAppointment;
                            appointment.strDisplayName = item.strDisplayName;

                            userAppointments.Add(appointment);
                        }
                        MyListView.ItemsSource = userAppointments;
                        // An empty response hides the list and shows lblmsg instead.
                        if (appointments.Count == 0)
                        {
                            lblmsg.IsVisible = true;
                            MyListView.IsVisible = false;
                        }
                        else
                        {
                            lblmsg.IsVisible = false;
                            MyListView.IsVisible = true;

                        }

                    }

                    catch (Exception ex)
                    {
                        // A failed request or bad JSON lands here; the user sees only a generic
                        // alert, not ex.Message.
                        var exceptions = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                    }
                    finally
                    {
                        // Runs after success or failure, so the spinner never stays on.
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }

                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }

            catch (WebException e1)
            {
                var ex = e1.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }


        }



    }
}
