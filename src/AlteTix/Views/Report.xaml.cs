/*
 * Loads report rows for Setings.userid from the API each time the page appears, rebuilds each row
 * with display flags taken from its Status, and shows them in MyListView. A search box filters the
 * cached reports list by Test, a menu list pushes other pages by item name, and a button on each
 * row opens ReportView for that row. The reports field is the shared state: OnGetList refills it
 * and Handle_TextChanged filters from it, so a search before the first load finishes sees an empty
 * or earlier list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using AlteTix.Model;
using AlteTix.Views;
using System.Collections.ObjectModel;
using AlteTix.Helpers;
using System.Linq;
using Syncfusion.ListView.XForms;

namespace AlteTix.Views
{
    public partial class Report : ContentPage
    {
        /// <summary>
        /// Holds the last loaded rows and is the source for every search; it starts empty.
        /// </summary>
        List<procPatientOrderForMobileAPI_Result> reports = new List<procPatientOrderForMobileAPI_Result>();
        public Report()
        {
            InitializeComponent();
            this.BindingContext = new MenuViewModel();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
        }
        private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Items are matched by exact name; a name not listed here does nothing.
            var p = (menu)e.ItemData;
            if (p.name == "Home")
            {
                await Navigation.PushAsync(new Home());
            }
            else if (p.name == "Appointments")
            {
                await Navigation.PushAsync(new DoctoreAppointment());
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
        /// Runs on every appearance, including the return from a pushed page, so the list is
        /// fetched again each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            activity.IsRunning = false;
            activity.IsVisible = false;
            // Not awaited; OnGetList handles its own errors by showing alerts.
            OnGetList();
        }
        protected async void OnGetList()
        {
            try
            {
                // When offline, only an alert is shown and the current list stays as it is.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
                {
                    try
                    {
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        // The client is disposed when the inner try block ends.
                        using var httpClient = new HttpClient();
                        var json = await httpClient.GetStringAsync(Setings.ApiUrl + "/api/GetReports/" + Setings.userid);
                        reports = JsonConvert.DeserializeObject<List<procPatientOrderForMobileAPI_Result>>(json);
                        // The rows are copied first because reports is cleared next and refilled
                        // from this copy in the loop.
                        ObservableCollection<procPatientOrderForMobileAPI_Result> reports1 = new ObservableCollection<procPatientOrderForMobileAPI_Result>(reports);
                        reports.Clear();
                        foreach (var s in reports1)
                        {
                            // Only these five fields are copied into the new row; any other fields
                            // keep their defaults.
                            procPatientOrderForMobileAPI_Result report = new procPatientOrderForMobileAPI_Result();
                            report.intReportTypeCode = s.intReportTypeCode;
                            report.intPatientOrderDetailCode = s.intPatientOrderDetailCode;
                            report.OrderDate = s.OrderDate;
                            report.Status = s.Status;
                            report.Test = s.Test;
                            // For example, Status "ReportReady" gives enabled and Visible "true"
                            // with color "White", while any other status gives "false", "false"
                            // and "#D3D3D3"; the values are strings, not booleans.
                            if (s.Status == "ReportReady")
                            {
                                report.enabled = "true";
                                report.Visible = "true";
                                report.color = "White";
                            }
                            else
                            {
                                report.enabled = "false";
                                report.Visible = "false";
                                report.color = "#D3D3D3";
                            }
                            
                            reports.Add(report);
                        }
                        // The plain list is assigned, so later changes to reports do not refresh
                        // the view by themselves.
                        MyListView.ItemsSource = reports;
                    }
                    catch (Exception err)
                    {
                        medicine.IsEnabled = false;
                        var message = err.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                    }
                    finally
                    {
                        // Runs after any error alert is closed, so medicine ends up enabled and
                        // the spinner hidden on both paths.
                        medicine.IsEnabled = true;
                        activity.IsRunning = false;
                        activity.IsVisible = false;
                    }
                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }
            catch (System.Net.WebException err)
            {
                var message = err.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        async void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Clearing the search shows a fresh copy of the full cached list.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                MyListView.ItemsSource = new ObservableCollection<procPatientOrderForMobileAPI_Result>(reports);
            }
            else
            {
                // Matches a case-insensitive substring of Test, so typing "cbc" matches a Test of
                // "CBC Profile".
                MyListView.ItemsSource = new ObservableCollection<procPatientOrderForMobileAPI_Result>(reports.Where(x => x.Test.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant())
                                                         || x.Test.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())));
            }
        }
        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            // The spinner stays on until OnAppearing hides it when this page is shown again.
            activity.IsRunning = true;
            activity.IsVisible = true;
            // The button's CommandParameter is expected to hold the row's report object, whose two
            // codes select the report to open.
            var item = (procPatientOrderForMobileAPI_Result)((Button)sender).CommandParameter;
            await Navigation.PushAsync(new ReportView(item.intPatientOrderDetailCode, item.intReportTypeCode));
        }
    }
}
