/*
 * Shows a popup that loads one consultant's timetable from the web API as soon as it is
 * constructed. It groups the entries by day and binds them to a list view. A label is shown when
 * the API returns no entries. Network and parsing errors become a generic alert instead of
 * reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using System.Collections.ObjectModel;
using MvvmHelpers;

using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using AlteTix.Model;
using Plugin.Connectivity;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsultantTimetable : PopupPage
    {
        #pragma warning disable CA2235 // Mark all non-serializable fields
        ObservableCollection<Group> groupedItems = new ObservableCollection<Group>();
        #pragma warning restore CA2235 // Mark all non-serializable fields
      
        /// <summary>
        /// Holds the latest deserialized API response and is replaced on each successful request.
        /// </summary>
        List<procGetConsultantTimetableAPI_Result> consultantTimeTable = new List<procGetConsultantTimetableAPI_Result>();
        /// <summary>
        /// Bound to MyListView; each Grouping is one day, keyed by strDay, holding that day's
        /// entries.
        /// </summary>
        public ObservableCollection<Grouping<string, procGetConsultantTimetableAPI_Result>> Items { get; set; }
                                                    = new ObservableCollection<Grouping<string, procGetConsultantTimetableAPI_Result>>();

        public ConsultantTimetable(long consultantcode)
        {
            InitializeComponent();
            // Started without awaiting: the async void method returns at its first await, so the
            // page appears before the data arrives.
            OnGetConsultantList(consultantcode);
        }

        protected async void OnGetConsultantList(long consultantid)
        {
            try
            {
                // When offline, no request is made and only the connection alert is shown.
                if (CrossConnectivity.Current.IsConnected)
                {

                    try
                    {

                        using var httpClient = new HttpClient();
                        // For consultant id 42 the URL ends in "/api/GetConsultantTimeTable/42"; a
                        // non-success status throws and lands in the inner catch.
                        var content = await httpClient.GetStringAsync(Helpers.Setings.ApiUrl + "/api/GetConsultantTimeTable/" + consultantid);
                        consultantTimeTable = JsonConvert.DeserializeObject<List<procGetConsultantTimetableAPI_Result>>(content);

                        var consultantTimeTableList = new List<procGetConsultantTimetableAPI_Result>(consultantTimeTable);

                        // Groups keep the order in which each day first appears, so entries Mon,
                        // Tue, Mon give Mon(2) then Tue(1).
                        var grouped = from obj in consultantTimeTableList
                                      group obj by obj.strDay into dayGroup
                                      select new Grouping<string, procGetConsultantTimetableAPI_Result>(dayGroup.Key, dayGroup);

                        foreach (var item in grouped)
                            Items.Add(item);

                        MyListView.ItemsSource = Items;

                        // A JSON body of null makes the copy above throw, so it reaches the inner
                        // catch rather than this check.
                        if (consultantTimeTableList.Count == 0)
                        {
                            lblmsg.IsVisible = true;
                        }
                        else
                        {
                            lblmsg.IsVisible = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        string ex1 = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                    }
                }
                else
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
            catch (WebException ex)
            {
                string ex1 = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }

    }


    /// <summary>
    /// Plain holder for four string properties with a parameterless constructor.
    /// </summary>
    class Contacts
    {
        public Contacts()
        {
        }

        public string Name { get; set; }
        public string speciality { get; set; }
        public string imgsource { get; set; }
        public string Time { get; set; }
    }
}
