/*
 * Drives the lab-services cart as a logged-in patient. Services are picked from the Lab Services
 * list and the Cart toolbar item opens CartDetail. Each test reads quantities and the three total
 * labels back from the screen. Checkout goes on through ShippingAddress and Payment to
 * ConfirmPayment, and the tests compare what the app shows with the orders and addresses the
 * in-process server records in its store. All helpers read the current Screen, so each works only
 * while its page is on top; AddToCart starts by tapping a "Lab Services" text, so that text must
 * be on screen when it is called.
 */
using AlteTix.Model;
using AlteTix.Views;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    public class CartTests : AppTest
    {
        /// <summary>
        /// The cart's list is named "mylistview", while the Lab Services list in AddToCart is
        /// "MyListView"; the two names differ only in case.
        /// </summary>
        ListView Cart => Named<ListView>("mylistview");
        /// <summary>
        /// Single throws if the service is missing or shown in two rows, so every use also checks
        /// that repeated adds merge into one row.
        /// </summary>
        Cell Row(string service) => Cart.CellOf(Cart.Items.Cast<procGetServices_Result>().Single(s => s.strServiceName == service));
        /// <summary>
        /// Joins subtotal, shipping and payable with " | " so one assertion checks all three, e.g.
        /// "PKR 900.00 | PKR 200.00 | PKR 1100.00".
        /// </summary>
        string Totals => string.Join(" | ", new[] { "totalsummary", "shippingcharges", "totalpayable" }.Select(n => Named<Label>(n).Text));

        /// <summary>
        /// Called with no names, it only opens the cart again, which is how tests look at it after
        /// navigating away.
        /// </summary>
        void AddToCart(params string[] services)
        {
            Tap("Lab Services");
            var list = Named<ListView>("MyListView");
            foreach (var name in services)
            {
                // Each tap adds the service once; tapping the same name twice is how a quantity of
                // 2 is built.
                Assert.True(list.Tap(list.Items.Cast<procGetServices_Result>().Single(s => s.strServiceName == name)));
                Forms.RunUntilIdle();
            }
            // Activate runs the toolbar item as a tap would, and the assertion after it requires
            // CartDetail to be on top.
            Screen.ToolbarItems.Single(t => t.Text == "Cart").Activate();
            Forms.RunUntilIdle();
            Assert.IsType<CartDetail>(Screen);
        }

        // Taps a text inside one named part of the screen (the page shows some texts twice).
        void TapIn(string part, string text) { Assert.True(Named<View>(part).FindByText<View>(text).Tap()); Forms.RunUntilIdle(); }

        [Fact]
        public void Services_to_cart_to_shipping_address_to_payment_places_the_order_and_confirms_its_number()
        {
            LogIn();
            // Each add raises a "Cart" alert; the duplicate Blood Sugar Fasting must end up as one
            // row with Qty 2.00.
            AddToCart("Blood Sugar Fasting", "Urine Routine Examination", "Blood Sugar Fasting");
            Assert.Equal("Cart", Forms.Alerts[^1].Title);
            Assert.NotNull(Row("Blood Sugar Fasting").FindByText<Label>("Qty. 2.00"));
            // Price is quantity times unit price: 2 × 250 = 500, with 250 per unit as seen in the
            // plus/minus test.
            Assert.NotNull(Row("Blood Sugar Fasting").FindByText<Label>("Price - Rs. 500.00"));
            // Subtotal 500 + 400 for Urine Routine Examination = 900, which is not above 1000, so
            // 200 shipping is added for 1100 payable.
            Assert.Equal("PKR 900.00 | PKR 200.00 | PKR 1100.00", Totals);

            Tap("Checkout");
            Assert.IsType<ShippingAddress>(Screen);
            var saved = Named<ListView>("lst");
            // Patient 200101 already has exactly one saved address on the server.
            Assert.Equal(new[] { "House 12, Street 5, F-7/2, Islamabad" }, saved.Items.Cast<tblShippingAddress>().Select(a => a.strAddress));
            TapIn("billingbtn2", "SECURE PAYMENT");
            // Payment is refused until an address is chosen, and the page stays.
            Assert.Equal("Please select shipping address", LastAlert.Message);
            // Tapping the saved row copies its text into EntryAddress, which the next SECURE
            // PAYMENT accepts.
            Assert.True(saved.Tap(saved.Items[0]));
            Forms.RunUntilIdle();
            Assert.Equal("House 12, Street 5, F-7/2, Islamabad", Named<Entry>("EntryAddress").Text);
            TapIn("billingbtn2", "SECURE PAYMENT");

            Assert.IsType<Payment>(Screen);
            Assert.Equal("PKR 1100.00", Named<Label>("totalpayable").Text);
            Tap("Place Order");

            Assert.IsType<ConfirmPayment>(Screen);
            // The store's last order is the one just placed, and its code must be the number
            // shown.
            var order = Server.Store.Orders.Last();
            Assert.Equal(order.strOrderCode, Named<Entry>("confirmpayment").Text);
            // Checks patient code 1001 (the account behind MR no 200101), address 1, products 900,
            // shipping 200 and total 1100.
            Assert.Equal((1001L, 1, 900m, 200, 1100m), (order.intPatientCode, order.intAddressId, order.dblProductTotalPrice, order.intShippingPrice, order.dblTotalPrice));
            // Order lines keep one entry per service with its merged quantity.
            Assert.Equal(new[] { "Blood Sugar Fasting x2", "Urine Routine Examination x1" }, order.tblOrderDetails.Select(d => d.strServiceName + " x" + d.intQty));

            Tap("Continue Shopping");
            Assert.IsType<Home>(Screen);
            // After the order, reopening the cart shows it emptied with the checkout area hidden.
            AddToCart();
            Assert.Empty(Cart.Items);
            Assert.False(Named<StackLayout>("checkoutt").IsVisible);
        }

        [Fact]
        public void Continue_Shopping_on_the_cart_and_on_the_shipping_address_page_opens_Home()
        {
            LogIn();
            AddToCart("Blood Sugar Fasting");
            Tap("Continue Shopping");
            Assert.IsType<Home>(Screen);

            AddToCart();
            Tap("Checkout");
            Assert.IsType<ShippingAddress>(Screen);
            Tap("Continue Shopping");
            Assert.IsType<Home>(Screen);
        }

        [Fact]
        public void Plus_and_minus_change_qty_and_totals_follow_the_shipping_rule_up_to_1000()
        {
            LogIn();
            AddToCart("Blood Sugar Fasting");
            // One unit costs 250, and shipping of 200 applies.
            Assert.Equal("PKR 250.00 | PKR 200.00 | PKR 450.00", Totals);
            Click(Row("Blood Sugar Fasting").FindByText<Button>("+"));
            Click(Row("Blood Sugar Fasting").FindByText<Button>("+"));
            Click(Row("Blood Sugar Fasting").FindByText<Button>("+"));
            Assert.NotNull(Row("Blood Sugar Fasting").FindByText<Label>("Qty. 4.00"));
            // At exactly 1000 shipping is still charged, so it is waived only above 1000.
            Assert.Equal("PKR 1000.00 | PKR 200.00 | PKR 1200.00", Totals);
            Click(Row("Blood Sugar Fasting").FindByText<Button>("+"));
            // Five units give 5 × 250 = 1250, which is above 1000, so shipping drops to 0.
            Assert.Equal("PKR 1250.00 | PKR 0.00 | PKR 1250.00", Totals);
            Click(Row("Blood Sugar Fasting").FindByText<Button>("-"));
            Assert.Equal("PKR 1000.00 | PKR 200.00 | PKR 1200.00", Totals);
            for (var i = 0; i < 3; i++) Click(Row("Blood Sugar Fasting").FindByText<Button>("-"));
            Assert.NotNull(Row("Blood Sugar Fasting").FindByText<Label>("Qty. 1.00"));
            Assert.True(Named<StackLayout>("checkoutt").IsVisible);

            // Minus at Qty 1 removes the row rather than leaving a zero quantity.
            Click(Row("Blood Sugar Fasting").FindByText<Button>("-"));

            Assert.Empty(Cart.Items);
            Assert.Equal("PKR 0.00 | PKR 0.00 | PKR 0.00", Totals);
            // With an empty cart all totals are zero and the checkout label cannot be tapped.
            Assert.False(Named<Label>("checkoutbtn").CanInteract);
        }

        [Fact]
        public void X_removes_a_service_from_the_cart_and_the_last_one_hides_checkout()
        {
            LogIn();
            AddToCart("Complete Blood Count (CBC)", "Lipid Profile");
            // 1800 for Lipid Profile + 650 for CBC = 2450, above 1000, so no shipping.
            Assert.Equal("PKR 2450.00 | PKR 0.00 | PKR 2450.00", Totals);
            // The first Button in a cart row is its remove (X) button.
            Click(Row("Lipid Profile").Descendants().OfType<Button>().First());
            Assert.Equal(new[] { "Complete Blood Count (CBC)" }, Cart.Items.Cast<procGetServices_Result>().Select(s => s.strServiceName));
            // Removing Lipid Profile leaves 650, which brings the 200 shipping back.
            Assert.Equal("PKR 650.00 | PKR 200.00 | PKR 850.00", Totals);
            Click(Row("Complete Blood Count (CBC)").Descendants().OfType<Button>().First());
            Assert.Empty(Cart.Items);
            Assert.False(Named<Label>("checkoutbtn").CanInteract);
        }

        /// <summary>
        /// Logs in as the given patient, adds HbA1c and checks out, ending on the address page.
        /// </summary>
        void ToShippingAddress(string mrNo = "200101", string password = "ali12345")
        {
            LogIn(mrNo, password);
            AddToCart("HbA1c");
            Tap("Checkout");
            Assert.IsType<ShippingAddress>(Screen);
        }

        [Fact]
        public void A_new_shipping_address_is_checked_field_by_field_then_saved_to_the_server_and_the_list()
        {
            ToShippingAddress("200102", "sana2020");
            // Patient 200102 has no saved address, so the page asks for a new one.
            Assert.Equal("Please Add New Shipping Address", LastAlert.Message);
            // radioButton2 switches the page to the new-address form.
            Assert.True(Named<Image>("radioButton2").Tap());
            Forms.RunUntilIdle();
            // Taps the form's own SECURE PAYMENT and reads the alert; validation stops at the
            // first bad field, so fields are fixed in page order.
            void Save(string expected)
            {
                TapIn("billingbtn", "SECURE PAYMENT");
                Assert.Equal(expected, LastAlert.Message);
            }

            Type("firstnameshipping", "Sa");
            Save("Please enter proper First Name with minimum 3 characters");
            Type("firstnameshipping", "na");
            Type("lastnameshipping", "Bi");
            Save("Please enter proper Last Name with minimum 3 characters");
            Type("lastnameshipping", "bi");
            Save("Please select City from list");
            // Focusing the city entry opens the city picker, which is then set to Rawalpindi.
            Assert.True(Named<Entry>("citytext").Focus());
            Forms.RunUntilIdle();
            Assert.True(Named<Picker>("cityshipping").Choose("Rawalpindi"));
            Forms.RunUntilIdle();
            Type("emailshipping", "sana.example.pk");
            Save("Please write proper email");
            Type("emailshipping", "@mail.pk ok");
            Save("Please write proper email");
            // The whole text is replaced through a gesture because Type can only append.
            Forms.Gesture(() => Named<Entry>("emailshipping").Text = "sana.example.pk@mail.pk");
            Type("contactshipping", "333123");
            Save("Please write phone no in correct format like this - 311-1234567");
            Type("contactshipping", "45678");
            // "333123" + "45678" becomes 333-1234567: the entry inserts the dash after the first
            // three digits.
            Assert.Equal("333-1234567", Named<Entry>("contactshipping").Text);
            Type("addresslshipping", "H1");
            // "H1" alone is rejected; with " Satellite Town" appended the address passes and the
            // save succeeds.
            Save("Please write proper Address");
            Type("addresslshipping", " Satellite Town");
            Save("Registration Data Successfully Inserted");

            // User code 1002 is the account behind 200102, and Rawalpindi is stored as city code
            // "276".
            var stored = Server.Store.ShippingAddresses.Single(a => a.intUserCode == 1002);
            Assert.Equal(("Sana", "Bibi", "276", "sana.example.pk@mail.pk", "333-1234567", "H1 Satellite Town"),
                (stored.strFirstName, stored.strLastName, stored.intCityCode, stored.strEmail, stored.strMobileNo, stored.strAddress));
            // Focusing EntryAddress shows the saved list, which now holds the new address.
            Assert.True(Named<Entry>("EntryAddress").Focus());
            Forms.RunUntilIdle();
            var saved = Named<ListView>("lst");
            Assert.True(saved.Tap(saved.Items.Single()));
            Forms.RunUntilIdle();
            TapIn("billingbtn2", "SECURE PAYMENT");
            Assert.IsType<Payment>(Screen);
        }

        [Fact]
        public void Edit_opens_the_address_in_the_popup_and_Update_changes_it_on_the_server()
        {
            ToShippingAddress();
            var saved = Named<ListView>("lst");
            // EDIT opens ChangeShippingAddressPopup, which becomes Screen as the top popup.
            Click(saved.CellOf(saved.Items[0]).FindByText<Button>("EDIT"));

            Assert.IsType<ChangeShippingAddressPopup>(Screen);
            Assert.Equal(("Muhammad", "Raza", "Islamabad", "311-1234567"), (Named<Entry>("firstnameshipping").Text,
                Named<Entry>("lastnameshipping").Text, Named<Entry>("citytext").Text, Named<Entry>("contactshipping").Text));
            // Appended to the existing address text.
            Type("addresslshipping", " (Gate 2)");
            Assert.True(Named<Entry>("citytext").Focus());
            Forms.RunUntilIdle();
            Assert.True(Named<Picker>("cityshipping").Choose("Rawalpindi"));
            Forms.RunUntilIdle();
            // The original email is kept so it can be put back after the failing check.
            var email = Named<Entry>("emailshipping").Text;
            Type("emailshipping", " (home)");
            Tap("UPDATE");
            Assert.Equal("Please write proper email", LastAlert.Message);
            Forms.Gesture(() => Named<Entry>("emailshipping").Text = email);
            Tap("UPDATE");

            Assert.Equal("Update successfully", LastAlert.Message);
            // After a successful update the popup is gone and ShippingAddress is on top again.
            Assert.IsType<ShippingAddress>(Screen);
            var stored = Server.Store.ShippingAddresses.Single();
            // The one stored address now has the appended text and city code 276, while the first
            // name is unchanged.
            Assert.Equal(("House 12, Street 5, F-7/2, Islamabad (Gate 2)", "276", "Muhammad"), (stored.strAddress, stored.intCityCode, stored.strFirstName));
        }
    }
}
