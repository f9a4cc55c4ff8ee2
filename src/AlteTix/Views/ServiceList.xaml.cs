/*
 * Service catalogue page. On construction it fetches the list from the GetServices endpoint and
 * binds it. Tapping a service adds it to the local SQLite cart table, either inserting a row with
 * quantity 1 or raising the quantity of the existing row, and raises Setings.Count. The button
 * opens CartDetail, and Payment later reads and clears the same table.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using AlteTix.Helpers;
using AlteTix.Model;
using AlteTix.persistence;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceList : ContentPage
    {
        SQLiteAsyncConnection _connection;
        List<procGetServices_Result> services = new List<procGetServices_Result>();

        public ServiceList()
        {
            InitializeComponent();
            _connection = DependencyService.Get<ISQLiteDb>().GetConnection();
            // OnGetList is async void, so the constructor returns before the list arrives, and any
            // failure is shown as an alert rather than thrown.
            OnGetList();
        }

        protected async void OnGetList()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    var httpClient = new HttpClient();
                    var content = await httpClient.GetStringAsync(Setings.ApiUrl + "/api/GetServices");
                    services = JsonConvert.DeserializeObject<List<procGetServices_Result>>(content);
                    MyListView.ItemsSource = services;
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
                finally
                {
                    activity.IsRunning = false;
                    activity.IsVisible = false;
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var service = e.Item as procGetServices_Result;
            if (service == null)
                return;
            try
            {
                // Makes sure the cart table exists before the lookup; an existing table is kept.
                await _connection.CreateTableAsync<procGetServices_Result>();
                // The lookup uses the primary key intServiceCode, so each service has at most one
                // cart row.
                var item = await _connection.FindAsync<procGetServices_Result>(service.intServiceCode);
                if (item == null)
                {
                    await _connection.InsertAsync(new procGetServices_Result
                    {
                        intServiceCode = service.intServiceCode,
                        strServiceName = service.strServiceName,
                        numOPDRate = service.numOPDRate,
                        qty = 1
                    });
                }
                else
                {
                    // Tapping the same service three times leaves one row with qty 3.
                    item.qty += 1;
                    await _connection.UpdateAsync(item);
                }
                // This counts taps, not distinct services: two taps on one service raise it by 2.
                Setings.Count += 1;
                await DisplayAlert("Cart", service.strServiceName + " added to cart", "Ok");
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CartDetail());
        }
    }
}
