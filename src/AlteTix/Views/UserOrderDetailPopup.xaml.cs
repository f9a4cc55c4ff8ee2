/*
 * Shows the detail lines of one order in a popup list and lets the user delete lines. The
 * constructor stores the order id and bill code, then starts OnGetList. OnGetList downloads the
 * lines as JSON, rebuilds them with a delete-visibility flag and binds them to mylistview.
 * Handle_Clicked deletes one line through the API and then calls OnGetList again with the stored
 * orderId, so the list is fetched again rather than edited locally. Handle_Tapped_1 closes the
 * popup and sends a message to the app.
 */
using AlteTix.Model;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserOrderDetailPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private int orderId;
        /// <summary>
        /// Stays null when the caller passes null, and a null value makes every row's delete flag
        /// "false".
        /// </summary>
        private long? _opdbillcode;
        List<tblOrderDetail> orderDetails = new List<tblOrderDetail>();
        public UserOrderDetailPopup(int id, long? opdbillcode)
        {
            InitializeComponent();
            orderId = id;
            if (opdbillcode != null)
            {
                _opdbillcode = opdbillcode;
            }
            // Not awaited, so the constructor returns before the data arrives, and any failure
            // appears as an alert from inside OnGetList.
            OnGetList(id);
        }
        protected async void OnGetList(int id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    HttpClient client1 = new HttpClient();
                    string content = await client1.GetStringAsync(string.Format(Helpers.Setings.ApiUrl + "/api/GetOrderDetail/" + id));
                    orderDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<List<tblOrderDetail>>(content);
                    ObservableCollection<tblOrderDetail> items = new ObservableCollection<tblOrderDetail>(orderDetails);
                    mylistview.ItemsSource = items;
                    // The ObservableCollection holds its own copy of the elements, so clearing
                    // orderDetails here leaves items intact for the loop below.
                    orderDetails.Clear();
                    foreach (var listitem in items)
                    {
                        // Only these four fields are copied, so any other tblOrderDetail fields
                        // keep their defaults in the list that is finally bound.
                        tblOrderDetail obj = new tblOrderDetail();
                        obj.intOrderDetailId = listitem.intOrderDetailId;
                        obj.intServiceCode = listitem.intServiceCode;
                        obj.strServiceName = listitem.strServiceName;
                        obj.numOPDRate = listitem.numOPDRate;
                        // Delete is shown only for a bill code of exactly 0: 0 gives "true", 15
                        // gives "false", and null gives "false" because a null long? never equals
                        // 0.
                        if (_opdbillcode == 0)
                        {
                            obj.deletevisible = "true";
                        }
                        else
                        {
                            obj.deletevisible = "false";
                        }
                        orderDetails.Add(obj);
                    }
                    // Replaces the first binding with the rebuilt list that carries the flags.
                    mylistview.ItemsSource = orderDetails;
                }
                catch (Exception ex)
                {
                    string sMessage = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }
        private async void Handle_Tapped_1(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            // Sent after the popup has been removed, with the current App instance as the sender.
            Xamarin.Forms.MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "OnCategoryCreated");
        }
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            // The tapped row comes from the button's CommandParameter.
            var value = (tblOrderDetail)((Button)sender).CommandParameter;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    HttpClient client1 = new HttpClient();
                    HttpResponseMessage response1 = await client1.DeleteAsync(string.Format(Helpers.Setings.ApiUrl + "/api/DeleteOrderDetail/" + value.intOrderDetailId));
                    // Throws on a non-success status, so a failed delete shows the generic alert
                    // and skips the reload.
                    response1.EnsureSuccessStatusCode();
                    // Not awaited, so this handler finishes while the list reloads in the
                    // background.
                    OnGetList(orderId);
                }
                catch (Exception ex)
                {
                    string sMessage = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
