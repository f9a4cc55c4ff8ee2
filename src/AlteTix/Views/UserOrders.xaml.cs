/*
 * Shows the signed-in user's orders in a list and lets the user reject an order, or accept it with
 * a pickup date, a time window and a payment method. Both loaders fetch the same GetOrders
 * endpoint, rebuild each order with status text, colour and button visibility taken from its
 * status code, and bind the result to MyListView; the notification loader also selects the order
 * whose code matches and scrolls to it. Accepting takes two calls in order: the accept button
 * handler stores the order id and shows the pickup panel, then the confirm handler reads that id
 * and the shared orderstatus object to send the PUT. After a successful status change the list is
 * reloaded through OnGetList.
 */
using Newtonsoft.Json;
using AlteTix.CustomControls;
using AlteTix.Helpers;
using AlteTix.Model;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserOrders : ContentPage
    {






        /// <summary>
        /// Current list bound to MyListView; each load replaces it with a new list of rebuilt
        /// display rows.
        /// </summary>
        List<tblOrder> orders = new List<tblOrder>();

        /// <summary>
        /// Request body for the status-change PUT; reject replaces it with a fresh object, while
        /// accept changes fields on whatever object is here at the time.
        /// </summary>
        tblOrder orderstatus = new tblOrder();
        DateTime dateselect;
        /// <summary>
        /// Order id chosen by the accept button in Handle_Clicked_1 and read later by
        /// Handle_Clicked_2, so the confirm step depends on that handler having run first.
        /// </summary>
        int orderid;
        /// <summary>
        /// Upper and lower bounds of the service window (23:00 and 07:00), checked by both
        /// time-picker focus handlers.
        /// </summary>
        TimeSpan span1 = new TimeSpan(23, 00, 0);
        TimeSpan span2 = new TimeSpan(7, 00, 0);


        public UserOrders()
        {

            InitializeComponent();
            BindingContext = new MenuViewModel();

            // Default window runs from one to two hours ahead, the same minimum offsets the
            // unfocus handlers enforce.
            tmpickerto.Time = DateTime.Now.AddHours(2).TimeOfDay;
            tmpickerfrom.Time = DateTime.Now.AddHours(1).TimeOfDay;

            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#01afe1");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.White;
            // Unsubscribing before subscribing keeps one handler per page, so each
            // "OnCategoryCreated" message from App reloads the list once instead of once per page
            // created.
            MessagingCenter.Unsubscribe<App>((App)Application.Current, "OnCategoryCreated");
            MessagingCenter.Subscribe<App>((App)Application.Current, "OnCategoryCreated", (sender) => {
                OnGetList();
            });
            OnGetList();
        }

        /// <summary>
        /// Checks the start time when its picker loses focus: a time outside 07:00–23:00 shows an
        /// alert and resets it to one hour from now, and a time that is in range but not later than
        /// now plus one hour is reset without an alert.
        /// </summary>
        private async void timefromunfocused(object sender, FocusEventArgs e)
        {
            if (tmpickerfrom.Time < span2 || tmpickerfrom.Time > span1)
            {               

                    await DisplayAlert("", "our service timing available from 7:00 AM to 11:00 PM", "ok");
                    tmpickerfrom.Time = DateTime.Now.AddHours(1).TimeOfDay;
                    tmpickerfrom.Focus();                
            }
            else if (tmpickerfrom.Time < DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(1)) || tmpickerfrom.Time == DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(1)))
            {
               
                    tmpickerfrom.Time = DateTime.Now.AddHours(1).TimeOfDay;
                    tmpickerfrom.Focus();               
            }
        }

        /// <summary>
        /// Same check as the start picker but with a two-hour minimum, so at 10:30 an end time of
        /// 12:20 is reset to 12:30.
        /// </summary>
        private async void timetounfocused(object sender, FocusEventArgs e)
        {
            if (tmpickerto.Time < span2 || tmpickerto.Time > span1)
            {              
                await DisplayAlert("", "our service timing available from 7:00 AM to 11:00 PM", "ok");
                tmpickerto.Time = DateTime.Now.AddHours(2).TimeOfDay;
                tmpickerto.Focus();             
            }
            else if (tmpickerto.Time < DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(2)) || tmpickerto.Time == DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(2)))
            {
                tmpickerto.Time = DateTime.Now.AddHours(2).TimeOfDay;
         tmpickerto.Focus();
            }


        }


        /// <summary>
        /// Used when opening the page for a given order code: it loads the list and selects that
        /// order, but sets no BindingContext, bar colours or message subscription, unlike the
        /// parameterless constructor.
        /// </summary>
        public UserOrders(string orderCode)
        {

            InitializeComponent();
            OnGetListNotification(orderCode);
        }

        /// <summary>
        /// Same load and status mapping as OnGetList, then selects and scrolls to the row whose
        /// strOrderCode equals orderCode.
        /// </summary>
        protected async void OnGetListNotification(string orderCode)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    using HttpClient httpClient = new HttpClient();

                    // The trailing "/0" is sent as a fixed path segment after the user id.
                    string restUrlOrders = Setings.ApiUrl + "/api/GetOrders/" + Setings.userid + "/0";
                    var uriOrders = new Uri(string.Format(restUrlOrders, string.Empty));
                    var responseOrders = await httpClient.GetStringAsync(uriOrders);
                    orders = JsonConvert.DeserializeObject<List<tblOrder>>(responseOrders);


                    // The ObservableCollection constructor copies the items, so clearing orders on
                    // the next line does not empty the collection being looped over.
                    var observableCollection = new System.Collections.ObjectModel.ObservableCollection<tblOrder>(orders);
                    orders.Clear();
                    foreach (tblOrder item in observableCollection)
                    {
                        tblOrder x = new tblOrder();
                        x.intOrderId = item.intOrderId;
                        x.strOrderCode = item.strOrderCode;
                        x.intInvoiceNo = item.intInvoiceNo;
                        x.dblTotalPrice = item.dblTotalPrice;
                        x.intShippingPrice = item.intShippingPrice;
                        x.dtOrderDate = item.dtOrderDate;
                        x.intStatus = item.intStatus;
                        x.strMrNo = item.strMrNo;
                        x.intOPDBillCode = item.intOPDBillCode;
                        x.dblProductTotalPrice = item.dblProductTotalPrice;

                        // Status codes map to row display: 1 Pending shows both buttons with an
                        // action note, 2 Accepted and 4 In-Process hide both, 3 Rejected shows
                        // only Accept, 5 Sample Collected hides both, and 6 Completed shows the
                        // button as "View Bill". A code outside 1–6 leaves these display fields
                        // unset.
                        if (item.intStatus == 1)
                        {
                            x.strStatus = "Pending";
                            x.statusColor = "Red";
                            x.isVisibleRejected = "true";
                            x.isVisibleAccepted = "true";
                            x.txt = "Accept";
                            x.msg = "*Please take an action for further process";
                        }

                        else if (item.intStatus == 2)
                        {
                            x.strStatus = "Accepted";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                        }
                        else if (item.intStatus == 3)
                        {
                            x.strStatus = "Rejected";
                            x.statusColor = "Red";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "true";
                            x.txt = "Accept";
                        }
                        else if (item.intStatus == 4)
                        {
                            x.strStatus = "In-Process";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                        }
                        else if (item.intStatus == 5)
                        {
                            x.strStatus = "Sample Collected";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                            x.txt = "View Bill";
                        }
                        else if (item.intStatus == 6)
                        {
                            x.strStatus = "Completed";
                            x.statusColor = "Blue";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "true";
                            x.txt = "View Bill";
                        }
                        orders.Add(x);
                    }
                    MyListView.ItemsSource = orders;

                    // FirstOrDefault yields null when no loaded order has the code, and that null
                    // is what gets selected and scrolled to.
                    var notifiedOrder = orders.Where(X => X.strOrderCode == orderCode).FirstOrDefault();

                    MyListView.SelectedItem = notifiedOrder;
                    MyListView.ScrollTo(notifiedOrder, ScrollToPosition.MakeVisible, false);
                }

                catch (Exception ex)
                {
                    string msg = ex.Message;
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                }
                finally
                {
                    activity.IsRunning = false;
                    activity.IsVisible = false;
                }
            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "ok");

            }

        }


        /// <summary>
        /// Fetches the user's orders, rebuilds each one with display fields from its status, and
        /// binds the list; when offline it only shows an alert, and any failure during the fetch or
        /// parse shows a generic alert, with the spinner hidden in finally either way.
        /// </summary>
        protected async void OnGetList()

        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    using HttpClient httpClient = new HttpClient();

                    string restUrlOrders = Setings.ApiUrl + "/api/GetOrders/" + Setings.userid + "/0";
                    var uriOrders = new Uri(string.Format(restUrlOrders, string.Empty));
                    var responseOrders = await httpClient.GetStringAsync(uriOrders);
                    orders = JsonConvert.DeserializeObject<List<tblOrder>>(responseOrders);


                    var observableCollection = new System.Collections.ObjectModel.ObservableCollection<tblOrder>(orders);
                    orders.Clear();
                    foreach (tblOrder item in observableCollection)
                    {
                        tblOrder x = new tblOrder();
                        x.intOrderId = item.intOrderId;
                        x.strOrderCode = item.strOrderCode;
                        x.intInvoiceNo = item.intInvoiceNo;
                        x.dblTotalPrice = item.dblTotalPrice;
                        x.intShippingPrice = item.intShippingPrice;
                        x.dtOrderDate = item.dtOrderDate;
                        x.intStatus = item.intStatus;
                        x.strMrNo = item.strMrNo;
                        x.intOPDBillCode = item.intOPDBillCode;
                        x.dblProductTotalPrice = item.dblProductTotalPrice;

                        if (item.intStatus == 1)
                        {
                            x.strStatus = "Pending";
                            x.statusColor = "Red";
                            x.isVisibleRejected = "true";
                            x.isVisibleAccepted = "true";
                            x.txt = "Accept";
                            x.msg = "*Please take an action for further process";
                        }

                        else if (item.intStatus == 2)
                        {
                            x.strStatus = "Accepted";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                        }
                        else if (item.intStatus == 3)
                        {
                            x.strStatus = "Rejected";
                            x.statusColor = "Red";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "true";
                            x.txt = "Accept";
                        }
                        else if (item.intStatus == 4)
                        {
                            x.strStatus = "In-Process";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                        }
                        else if (item.intStatus == 5)
                        {
                            x.strStatus = "Sample Collected";
                            x.statusColor = "Green";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "false";
                            x.txt = "View Bill";
                        }
                        else if (item.intStatus == 6)
                        {
                            x.strStatus = "Completed";
                            x.statusColor = "Blue";
                            x.isVisibleRejected = "false";
                            x.isVisibleAccepted = "true";
                            x.txt = "View Bill";
                        }
                        orders.Add(x);

                    }
                    MyListView.ItemsSource = orders;

                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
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

        /// <summary>
        /// Tapping a row opens the detail popup for that order, passing both its order id and its
        /// OPD bill code.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var order = (tblOrder)e.Item;

            Navigation.PushPopupAsync(new UserOrderDetailPopup(order.intOrderId, order.intOPDBillCode));
        }
        /// <summary>
        /// Reject flow: hides the pickup panel, asks for confirmation, then sends a PUT whose body
        /// carries only status 3 for the tapped order's id, and reloads the list on success.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            dttimestck.IsVisible = false;
            // The order comes from the button's CommandParameter, so the row template is expected
            // to bind each button to its tblOrder.
            tblOrder itemm = (tblOrder)((Button)sender).CommandParameter;

            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {

                    if (await DisplayAlert("", "Are you sure you want to reject this order?", "Yes", "No") == true)
                    {
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        // Replacing the shared object here also clears any pickup date, times or
                        // payment method left on it by an earlier accept.
                        orderstatus = new tblOrder { intStatus = 3 };

                        using HttpClient client = new HttpClient();


                        HttpContent contentpost = new StringContent(JsonConvert.SerializeObject(orderstatus));
                        contentpost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var result = await client.PutAsync(Setings.ApiUrl + "/api/OrderStatusChange/" + itemm.intOrderId, contentpost);
                        Console.WriteLine(result.IsSuccessStatusCode);
                        if (result.IsSuccessStatusCode)
                        {
                            await DisplayAlert("", "Order has been rejected Successfully", "Ok");
                            OnGetList();
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");

                            activity.IsVisible = false;
                            activity.IsRunning = false;
                        }
                    }

                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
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

        /// <summary>
        /// Shared Accept / View Bill button: a completed order (status 6) opens its report by OPD
        /// bill code, and any other status stores the order id and shows the pickup panel for
        /// Handle_Clicked_2.
        /// </summary>
        async void Handle_Clicked_1(object sender, EventArgs e)
        {
            tblOrder itemm = (tblOrder)((Button)sender).CommandParameter;
            if (itemm.intStatus == 6)
            {
                await Navigation.PushAsync(new ReportViewOPD(itemm.intOPDBillCode));
            }
            else
            {
                orderid = itemm.intOrderId;
                dttimestck.IsVisible = true;


            }

        }
        /// <summary>
        /// Confirm-accept flow: requires a payment method and a confirmation, then fills
        /// orderstatus with status 2, the pickup date, the time window and the payment code, and
        /// PUTs it for the order id stored earlier in orderid.
        /// </summary>
        async void Handle_Clicked_2(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {


                    if ((paymentmethod.SelectedItem == null))
                    {
                        await DisplayAlert("", "Please select payment method", "Ok");

                    }
                    else
                    {
                        if (await DisplayAlert("", "Are you sure you want to accept this order?", "Yes", "No") == true)
                        {
                            activity.IsRunning = true;
                            activity.IsVisible = true;
                            orderstatus.intStatus = 2;

                            // Formatting the picked date and parsing it back keeps only the day,
                            // so the pickup value is that date at midnight.
                            orderstatus.dtPickup = Convert.ToDateTime(datepicker.Date.ToString("yyyy/MM/dd"));
                            var date1 = DateTime.Today.Add(tmpickerfrom.Time);
                            // Adding the picker time to today and formatting it as "HH:mm:ss"
                            // drops fractions of a second, so 14:05:30.250 is sent as 14:05:30.
                            var from = TimeSpan.Parse(date1.ToString("HH:mm:ss"));
                            var date2 = DateTime.Today.Add(tmpickerto.Time);
                            var to = TimeSpan.Parse(date2.ToString("HH:mm:ss"));

                            orderstatus.tmFrom = from;
                            orderstatus.tmTo = to;
                            // Picker positions 0, 1 and 2 are sent as payment codes 1, 2 and 3;
                            // any other index leaves intPaymentMethod as it already was on
                            // orderstatus.
                            if (paymentmethod.SelectedIndex == 0)
                            {
                                orderstatus.intPaymentMethod = 1;
                            }
                            else if (paymentmethod.SelectedIndex == 1)
                            {
                                orderstatus.intPaymentMethod = 2;
                            }
                            else if(paymentmethod.SelectedIndex == 2)
                            {
                                orderstatus.intPaymentMethod = 3;
                            }

                            using HttpClient client = new HttpClient();


                            HttpContent contentpost = new StringContent(JsonConvert.SerializeObject(orderstatus));
                            contentpost.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            var result = await client.PutAsync(Setings.ApiUrl + "/api/OrderStatusChange/" + orderid, contentpost);
                            Console.WriteLine(result.IsSuccessStatusCode);
                            if (result.IsSuccessStatusCode)
                            {
                                await DisplayAlert("", "Order accepted Successfully", "Ok");
                                // The pickup panel is hidden only after the server accepts the
                                // change, so after a failure it stays open and the user can retry.
                                dttimestck.IsVisible = false;
                                OnGetList();
                            }
                            else
                            {
                                await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");

                                activity.IsVisible = false;
                                activity.IsRunning = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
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

        /// <summary>
        /// Records the newly picked date in dateselect each time the date picker changes.
        /// </summary>
        void Handle_DateSelected(object sender, DateChangedEventArgs e)
        {
            dateselect = datepicker.Date;
        }
    }
}
