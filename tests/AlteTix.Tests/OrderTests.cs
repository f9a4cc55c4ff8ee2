/*
 * Exercises the My Orders list and its detail popup against the fake server's six seeded orders.
 * It covers status labels, colours and buttons, accepting with a pickup date, time and payment
 * method, rejecting after a confirmation, deleting a line item, the bill PDF, and opening the list
 * from a push notification. Row and CellOf find an order by its code among the list's items.
 * Stored reads the server's copy, so each test checks both what is shown and what was saved.
 */
using System.Text;
using AlteTix.CustomControls;
using AlteTix.Model;
using AlteTix.Views;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    public class OrderTests : AppTest
    {
        ListView Orders => Named<ListView>("MyListView");
        /// <summary>
        /// Single throws if the code is missing or listed twice, so every lookup also checks that
        /// the order appears once.
        /// </summary>
        tblOrder Row(string code) => Orders.Items.Cast<tblOrder>().Single(o => o.strOrderCode == code);
        Cell CellOf(string code) => Orders.CellOf(Row(code));
        /// <summary>
        /// Only buttons that can be interacted with are counted, so hidden or disabled ones stay
        /// out of the comma-joined lists compared below.
        /// </summary>
        string[] ButtonsOf(string code) => CellOf(code).Descendants().OfType<Button>().Where(b => b.CanInteract).Select(b => b.Text).ToArray();
        AlteTixApi.Order Stored(string code) => Server.Store.Orders.Single(o => o.strOrderCode == code);

        /// <summary>
        /// Seconds modulo 86400 drop whole days, so a picker holding 25:30 reads as 01:30.
        /// </summary>
        static TimeSpan Shown(TimePicker p) => TimeSpan.FromSeconds((int)p.Time.TotalSeconds % 86400); // the clock time it shows

        void OpenMyOrders() { LogIn(); Tap("My Orders"); Assert.IsType<UserOrders>(Screen); }

        [Fact]
        public void My_orders_show_every_order_with_its_status_text_colour_and_buttons()
        {
            OpenMyOrders();

            // Pending offers Accept and Reject, Rejected offers only Accept, Completed offers View
            // Bill, and the three in-between states offer nothing. Red marks Pending and Rejected,
            // green the in-progress states, and blue Completed.
            var expected = new[]
            {
                ("ORD-00006", "Pending", Color.Red, "Accept,Reject"), ("ORD-00005", "Accepted", Color.Green, ""),
                ("ORD-00004", "Rejected", Color.Red, "Accept"), ("ORD-00003", "In-Process", Color.Green, ""),
                ("ORD-00002", "Sample Collected", Color.Green, ""), ("ORD-00001", "Completed", Color.Blue, "View Bill"),
            };
            Assert.Equal(new[] { "3006", "3005", "3004", "3003", "3002", "3001" }, // the invoice number heads each row
                Orders.Items.Select(o => Orders.CellOf(o).Descendants().OfType<Label>().First().Text));
            foreach (var (code, text, colour, buttons) in expected)
            {
                var status = CellOf(code).FindByText<Label>(text);
                Assert.NotNull(status);
                Assert.Equal(colour, status.TextColor);
                Assert.Equal(buttons, string.Join(",", ButtonsOf(code)));
            }
            Assert.NotNull(CellOf("ORD-00006").FindByText<Label>("*Please take an action for further process"));
        }

        [Fact]
        public void Order_detail_popup_lists_items_and_X_deletes_one_then_closing_reloads_the_orders()
        {
            OpenMyOrders();
            var leftPage = Screen; // a My Orders page the user has left reloads nothing afterwards
            var leftList = Orders.ItemsSource;
            // Leaving and reopening My Orders creates a second page. The final assertion shows
            // that only this open page reloads when the popup closes.
            Forms.PressBack();
            Tap("My Orders");
            Assert.True(Orders.Tap(Row("ORD-00005")));
            Forms.RunUntilIdle();
            var popup = Assert.IsType<UserOrderDetailPopup>(Screen);
            var items = Named<ListView>("mylistview");
            Assert.Equal(new[] { "Thyroid Profile (T3, T4, TSH)", "Hepatitis B Surface Antigen", "Blood Sugar Fasting" },
                items.Items.Cast<tblOrderDetail>().Select(d => d.strServiceName));
            Assert.NotNull(items.CellOf(items.Items[1]).FindByText<Label>("Price - Rs. 900.00"));

            // Deleting the 900.00 item lowers the server total to 2750 and removes the row from
            // the popup at once.
            Click(items.CellOf(items.Items[1]).FindByText<Button>("X"));

            Assert.Equal(2750m, Stored("ORD-00005").dblTotalPrice);
            Assert.Equal(new[] { "Thyroid Profile (T3, T4, TSH)", "Blood Sugar Fasting" },
                Named<ListView>("mylistview").Items.Cast<tblOrderDetail>().Select(d => d.strServiceName));

            // Tapping a remaining item closes the popup, and the reloaded list shows the new total
            // with a thousands separator.
            Tap("Blood Sugar Fasting");

            Assert.IsType<UserOrders>(Screen);
            Assert.NotNull(CellOf("ORD-00005").FindByText<Label>("Total - Rs. 2,750.00"));
            Assert.Same(leftList, leftPage.FindByName<ListView>("MyListView").ItemsSource);

            // An item the server no longer holds: the delete is refused and the popup says so.
            Assert.True(Orders.Tap(Row("ORD-00005")));
            Forms.RunUntilIdle();
            // Removed on the server after the popup loaded, so the popup's first row still shows
            // the item.
            Stored("ORD-00005").tblOrderDetails.RemoveAt(0);
            Click(Named<ListView>("mylistview").CellOf(Named<ListView>("mylistview").Items[0]).FindByText<Button>("X"));
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
        }

        [Fact]
        public void A_billed_orders_detail_popup_offers_no_X()
        {
            OpenMyOrders();
            Assert.True(Orders.Tap(Row("ORD-00001")));
            Forms.RunUntilIdle();
            var items = Named<ListView>("mylistview");

            Assert.Equal(2, items.Items.Count);
            // Every X on a completed order's items refuses the click, and the server still holds
            // both items.
            Assert.All(items.Items, i => Assert.False(items.CellOf(i).FindByText<Button>("X").Click()));
            Assert.Equal(2, Stored("ORD-00001").tblOrderDetails.Count);
        }

        [Fact]
        public void Reject_asks_first_and_on_Yes_the_order_shows_Rejected()
        {
            OpenMyOrders();
            // The first Reject only asks for confirmation; the status stays 1 until an answer
            // arrives.
            Click(CellOf("ORD-00006").FindByText<Button>("Reject"));
            Assert.Equal("Are you sure you want to reject this order?", LastAlert.Message);
            Assert.Equal(1, Stored("ORD-00006").intStatus);

            // The yes answer is scripted before the next confirmation. Between the two Reject
            // clicks, another order is given a payment method.
            Answer(true);
            Click(CellOf("ORD-00004").FindByText<Button>("Accept")); // another order's pickup and payment stay its own
            Assert.True(Named<Picker>("paymentmethod").Choose("Cash On Delivery"));
            Tap("Update");
            Click(CellOf("ORD-00006").FindByText<Button>("Reject"));

            Assert.Equal("Order has been rejected Successfully", LastAlert.Message);
            Assert.Equal(3, Stored("ORD-00006").intStatus);
            // Rejecting moves the status from 1 to 3 and leaves pickup at DateTime.MinValue and
            // payment method 0. Afterwards only Accept is offered.
            Assert.Equal((DateTime.MinValue, 0), (Stored("ORD-00006").dtPickup, Stored("ORD-00006").intPaymentMethod));
            Assert.NotNull(CellOf("ORD-00006").FindByText<Label>("Rejected"));
            Assert.Equal(new[] { "Accept" }, ButtonsOf("ORD-00006"));
        }

        [Fact]
        public void Accept_needs_a_payment_method_then_stores_pickup_date_times_and_method()
        {
            OpenMyOrders();
            Assert.False(Named<StackLayout>("dttimestck").IsVisible);
            Click(CellOf("ORD-00006").FindByText<Button>("Accept"));
            // The pickup date and time panel is visible only while an order is being accepted.
            Assert.True(Named<StackLayout>("dttimestck").IsVisible);

            Tap("Update");
            Assert.Equal("Please select payment method", LastAlert.Message);

            var from = Named<CustomTimePicker24H>("tmpickerfrom");
            from.Focus();
            // 5:00 lies before the 7:00 start of the allowed window, so choosing it raises the
            // timing alert.
            from.Choose(new TimeSpan(5, 0, 0));
            Forms.RunUntilIdle();
            Assert.Equal("our service timing available from 7:00 AM to 11:00 PM", LastAlert.Message);

            var day = DateTime.Today.AddDays(2);
            Assert.True(Named<DatePicker>("datepicker").Choose(day));
            Assert.True(Named<Picker>("paymentmethod").Choose("Cash On Delivery"));
            Answer(true);
            Tap("Update");

            Assert.Equal("Order accepted Successfully", LastAlert.Message);
            var o = Stored("ORD-00006");
            // Cash On Delivery is stored as method 1 and acceptance as status 2. The stored times
            // must match what the two pickers show, read through Shown.
            Assert.Equal((2, day, 1), (o.intStatus, o.dtPickup, o.intPaymentMethod));
            Assert.Equal(Shown(from), o.tmFrom);
            Assert.Equal(Shown(Named<CustomTimePicker24H>("tmpickerto")), o.tmTo);
            Assert.NotNull(CellOf("ORD-00006").FindByText<Label>("Accepted"));
            Assert.False(Named<StackLayout>("dttimestck").IsVisible);
        }

        [Fact]
        public void View_Bill_of_a_completed_order_loads_its_bill_PDF()
        {
            OpenMyOrders();
            // The first attempt fails on the server: it must alert and hide the spinner. Back is
            // pressed before the retry, which opens the bill viewer.
            ServerFails(true);
            Click(CellOf("ORD-00001").FindByText<Button>("View Bill"));
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            Assert.False(Named<ActivityIndicator>("activity").IsVisible);
            ServerFails(false);
            Forms.PressBack();
            Click(CellOf("ORD-00001").FindByText<Button>("View Bill"));

            Assert.IsType<ReportViewOPD>(Screen);
            // Latin1 maps each byte to one character, so the PDF's header and plain text can be
            // searched as a string.
            var pdf = Encoding.Latin1.GetString(Named<SfPdfViewer>("web").DocumentBytes);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Bill No: 45001", pdf);

            ServerFails(true);
            Forms.Alerts.Clear();
            Tap("Share");
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
        }

        [Fact]
        public void An_opened_push_notification_shows_my_orders_with_that_order_selected()
        {
            LogIn();
            // An opened notification carrying an orderCode lands on My Orders with that order
            // selected and all six orders listed.
            CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object> { ["orderCode"] = "ORD-00002" });
            Forms.RunUntilIdle();

            Assert.IsType<UserOrders>(Screen);
            Assert.Equal("ORD-00002", ((tblOrder)Orders.SelectedItem).strOrderCode);
            Assert.Equal(6, Orders.Items.Count);
            Assert.Empty(ButtonsOf("ORD-00002"));

            var alerts = Forms.Alerts.Count; // an order code that is not in the list: the list shows, nothing selected
            CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object> { ["orderCode"] = "ORD-09999" });
            Forms.RunUntilIdle();
            Assert.Equal((6, null, alerts), (Orders.Items.Count, Orders.SelectedItem, Forms.Alerts.Count));
        }
    }
}
