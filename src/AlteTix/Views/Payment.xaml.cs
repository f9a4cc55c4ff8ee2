/*
 * Checkout page. Each time it appears, it reads the cart from the local SQLite service table and
 * shows the subtotal, shipping and total. On the place-order tap it posts these, with patient, MR
 * number and address id from Setings, as a tblOrder to the InsertOrder endpoint. Only a success
 * status empties the cart, resets the counter and pushes ConfirmPayment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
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
    public partial class Payment : ContentPage
    {
        SQLiteAsyncConnection _connection;
        /// <summary>
        /// The cart rows and both prices are kept from OnAppearing, so the order sends what was
        /// displayed.
        /// </summary>
        List<procGetServices_Result> _LocalItem = new List<procGetServices_Result>();
        decimal productsPrice;
        decimal shippingPrice;

        public Payment()
        {
            InitializeComponent();
            _connection = DependencyService.Get<ISQLiteDb>().GetConnection();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Creates the table first so the read below works even when nothing was ever added; an
            // existing table is left as it is.
            await _connection.CreateTableAsync<procGetServices_Result>();
            _LocalItem = await _connection.Table<procGetServices_Result>().ToListAsync();
            productsPrice = _LocalItem.Sum(p => p.total_price);
            // Shipping is 200 when the subtotal is above 1 and at most 1000, otherwise 0. For
            // example, 3 × 300 = 900 gives 200 and a total of 1100, 1200 gives 0, and an empty
            // cart gives 0.
            shippingPrice = productsPrice <= 1000 && productsPrice > 1 ? 200 : 0;
            subtotal.Text = "PKR " + productsPrice.ToString("0.00");
            shippingcharges.Text = "PKR " + shippingPrice.ToString("0.00");
            totalpayable.Text = "PKR " + (productsPrice + shippingPrice).ToString("0.00");
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // The button stays disabled while the request runs, so a second tap cannot
                    // post the same order again; finally re-enables it on every path.
                    placeorder.IsEnabled = false;
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    // An empty or non-numeric userid makes Convert.ToInt64 throw, and the catch
                    // turns that into the generic alert.
                    var order = new tblOrder
                    {
                        intPatientCode = Convert.ToInt64(Setings.userid),
                        strMrNo = Setings.mrno,
                        intAddressId = Setings.addressId,
                        dblProductTotalPrice = productsPrice,
                        intShippingPrice = (int)shippingPrice,
                        dblTotalPrice = productsPrice + shippingPrice,
                        tblOrderDetails = _LocalItem.Select(p => new tblOrderDetail
                        {
                            intServiceCode = p.intServiceCode,
                            strServiceName = p.strServiceName,
                            numOPDRate = p.numOPDRate,
                            intQty = p.qty
                        }).ToList()
                    };
                    HttpClient client = new HttpClient();
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(order));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync(Setings.ApiUrl + "/api/InsertOrder", content);
                    // A non-success status leaves the local cart untouched, so the order can be
                    // placed again.
                    if (response.IsSuccessStatusCode)
                    {
                        // Clearing the rows and resetting the counter together keeps Setings.Count
                        // in step with the now empty table.
                        await _connection.DeleteAllAsync<procGetServices_Result>();
                        Setings.Count = 0;
                        await Navigation.PushAsync(new ConfirmPayment());
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                }
                finally
                {
                    activity.IsRunning = false;
                    activity.IsVisible = false;
                    placeorder.IsEnabled = true;
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }
    }
}
