/*
 * Shows a shopping cart kept in a local SQLite table of procGetServices_Result rows, along with
 * its subtotal, shipping charge and total payable. The constructor opens the connection once, and
 * OnAppearing and each button handler then reload the whole table into _LocalItem and rebind the
 * list. Handlers first change rows through raw SQL keyed on intServiceCode and then run the same
 * reload-and-recompute steps. Setings.Count is lowered whenever a row is deleted and reset to 0
 * when the cart is empty. The delete handler also copies that count onto the first toolbar item's
 * badge.
 */
using AlteTix.Helpers;
using AlteTix.Model;
using AlteTix.persistence;
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartDetail : ContentPage
    {
        /// <summary>
        /// Shared connection obtained in the constructor; every handler uses it, so the constructor
        /// must run before any of them.
        /// </summary>
        SQLiteAsyncConnection _connection;
        /// <summary>
        /// Replaced with a new collection on every reload rather than edited in place, so the list
        /// view is rebound each time.
        /// </summary>
        ObservableCollection<procGetServices_Result> _LocalItem;

        public CartDetail()
        {
            InitializeComponent();
            // The cast on the next two lines assumes the application's main page is a
            // NavigationPage; any other page type makes the cast return null and the property set
            // throw.
            BindingContext = new MenuViewModel();

            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#01afe1");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.White;


            // The platform-specific ISQLiteDb implementation supplies the connection through
            // DependencyService.
            _connection = DependencyService.Get<ISQLiteDb>().GetConnection();

        }
        protected async override void OnAppearing()
        {
            // Creating the table first lets the query below succeed on a first visit, when no item
            // has been stored yet.
            await _connection.CreateTableAsync<procGetServices_Result>();
            var data = await _connection.Table<procGetServices_Result>().ToListAsync();
            _LocalItem = new ObservableCollection<procGetServices_Result>(data);
            mylistview.ItemsSource = _LocalItem;
            // The subtotal is the sum of total_price over all stored rows, formatted with two
            // decimals after the "PKR " prefix.
            totalsummary.Text = "PKR "+ _LocalItem.Sum(p => p.total_price).ToString("0.00");

            // Shipping is 200 only when the subtotal is above 1 and at most 1000. For example, 750
            // gives 200 and 1500 gives 0, and an empty cart (sum 0) also gives 0.
            if (_LocalItem.Sum(p => p.total_price) <= 1000 && _LocalItem.Sum(p => p.total_price) > 1)
            {
                shippingcharges.Text = "PKR 200.00";
            }
            else
            {
                shippingcharges.Text = "PKR 0.00";
            }

            // Substring(4) strips the four-character "PKR " prefix, so the numbers are re-read
            // from the label texts that were just written.
            var first = totalsummary.Text.Substring(4);
            var second = shippingcharges.Text;
            second = second.Substring(4);

            // Tracing a subtotal of 750: "750.00" plus "200.00" gives a total of 950.00.
            var final = Convert.ToDecimal(first) + Convert.ToDecimal(second);

            totalpayable.Text = "PKR "+ final.ToString(("0.00"));


            // An empty cart hides the checkout controls and resets the shared item count to 0.
            if (_LocalItem.Count == 0)
            {
                Setings.Count = 0;
                checkoutbtn.IsVisible = false;
                checkoutbtnimage.IsVisible = false;
                checkoutt.IsVisible = false;
            }
            else
            {
                checkoutbtn.IsVisible = true; checkoutt.IsVisible = true;
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Removes the row whose CommandParameter the tapped button carries, lowers the shared
        /// count by one, reloads and recomputes as OnAppearing does, and refreshes the toolbar
        /// badge.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var obj = ((Button)sender).CommandParameter as procGetServices_Result;

                // QueryAsync runs the DELETE; every row with that intServiceCode is removed and
                // the returned list is ignored.
                await _connection.QueryAsync<procGetServices_Result>("delete from procGetServices_Result where intServiceCode=?", obj.intServiceCode);
                Setings.Count -= 1;

               

                var data = await _connection.Table<procGetServices_Result>().ToListAsync();
                _LocalItem = new ObservableCollection<procGetServices_Result>(data);
                mylistview.ItemsSource = _LocalItem;
                totalsummary.Text = "PKR " + _LocalItem.Sum(p => p.total_price).ToString("0.00");

                if (_LocalItem.Sum(p => p.total_price) <= 1000 && _LocalItem.Sum(p => p.total_price) > 1)
                {
                    shippingcharges.Text = "PKR 200.00";
                }
                else
                {
                    shippingcharges.Text = "PKR 0.00";
                }

                var first = totalsummary.Text.Substring(4);
                var second = shippingcharges.Text;
                second = second.Substring(4);

                var final = Convert.ToDecimal(first) + Convert.ToDecimal(second);

                totalpayable.Text = "PKR " + final.ToString(("0.00"));


                if (_LocalItem.Count == 0)
                {
                    Setings.Count = 0;
                    checkoutbtn.IsVisible = false;
                    checkoutbtnimage.IsVisible = false;
                    checkoutt.IsVisible = false;
                }
                else
                {
                    checkoutbtn.IsVisible = true; checkoutt.IsVisible = true;
                }
                // Clamps the count so the badge never shows a negative number after repeated
                // decrements.
                if (Setings.Count < 1)
                {
                    Setings.Count = 0;
                }
                // The badge is set only when the page has a toolbar item, and always on the first
                // one.
                if (this.ToolbarItems.Count > 0)
                {

                    DependencyService.Get<Services.IToolbarItemBadgeService>().SetBadge(this, this.ToolbarItems.First(), Setings.Count.ToString(), Color.Red, Color.White);

                }


            }

            catch (Exception)
            {

                throw;
            }

        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
         
        }

        private void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Home());
        }

        private async void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            // Checkout continues on the shipping-address page.
            await Navigation.PushAsync(new ShippingAddress());
        }

        private  void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {
        }

        private void mylistview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            var clickedServices = e.Item as procGetServices_Result;
        }

        /// <summary>
        /// Adds one to the quantity of the row bound to the button, then reloads the table and
        /// recomputes all three amounts.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var obj = ((Button)sender).CommandParameter as procGetServices_Result;
                // The new quantity comes from the in-memory object's qty, taken from the most
                // recent reload, not from a fresh read.
                await _connection.QueryAsync<procGetServices_Result>("update procGetServices_Result set qty=? where intServiceCode=?", obj.qty + 1, obj.intServiceCode);
                var data = await _connection.Table<procGetServices_Result>().ToListAsync();
                _LocalItem = new ObservableCollection<procGetServices_Result>(data);
                mylistview.ItemsSource = _LocalItem;
                totalsummary.Text = "PKR " + _LocalItem.Sum(p => p.total_price).ToString("0.00");
                if (_LocalItem.Sum(p => p.total_price) <= 1000 && _LocalItem.Sum(p => p.total_price) > 1)
                {
                    shippingcharges.Text = "PKR 200.00";
                }
                else
                {
                    shippingcharges.Text = "PKR 0.00";
                }

                var first = totalsummary.Text.Substring(4);
                var second = shippingcharges.Text;
                second = second.Substring(4);

                var final = Convert.ToDecimal(first) + Convert.ToDecimal(second);

                totalpayable.Text = "PKR " + final.ToString(("0.00"));
            }
            catch (Exception ex)
            {
                // Any failure is caught and only its message is kept, so the labels keep their
                // last values.
                var s = ex.Message;
            }
            
        }

        /// <summary>
        /// Lowers the quantity of the bound row by one. When the quantity is already 1, the row is
        /// deleted and the shared count drops, rather than storing a quantity of 0.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            try
            {
                var obj = ((Button)sender).CommandParameter as procGetServices_Result;
                if (obj.qty == 1)
                {

                    // Deleting at quantity 1 keeps the table free of rows with a quantity of zero.
                    await _connection.QueryAsync<procGetServices_Result>("delete from  procGetServices_Result where intServiceCode=?", obj.intServiceCode);
                    Setings.Count -= 1;
                    var data = await _connection.Table<procGetServices_Result>().ToListAsync();
                    _LocalItem = new ObservableCollection<procGetServices_Result>(data);
                    mylistview.ItemsSource = _LocalItem;
                    totalsummary.Text = "PKR " + _LocalItem.Sum(p => p.total_price).ToString("0.00");
                    if (_LocalItem.Sum(p => p.total_price) <= 1000 && _LocalItem.Sum(p => p.total_price) > 1)
                    {
                        shippingcharges.Text = "PKR 200.00";
                    }
                    else
                    {
                        shippingcharges.Text = "PKR 0.00";
                    }

                    var first = totalsummary.Text.Substring(4);
                    var second = shippingcharges.Text;
                    second = second.Substring(4);

                    var final = Convert.ToDecimal(first) + Convert.ToDecimal(second);

                    totalpayable.Text = "PKR " + final.ToString(("0.00"));
                    // This branch may have just removed the last row, so the checkout controls are
                    // hidden when nothing remains.
                    if (_LocalItem.Count == 0)
                    {
                        Setings.Count = 0;
                        checkoutbtn.IsVisible = false;
                        checkoutbtnimage.IsVisible = false;
                        checkoutt.IsVisible = false;
                    }

                }
                else
                {
                // Quantities above 1 are decremented in place, and the row stays in the cart.
                await _connection.QueryAsync<procGetServices_Result>("update procGetServices_Result set qty=? where intServiceCode=?", obj.qty - 1, obj.intServiceCode);
                var data = await _connection.Table<procGetServices_Result>().ToListAsync();
                _LocalItem = new ObservableCollection<procGetServices_Result>(data);
                mylistview.ItemsSource = _LocalItem;
                totalsummary.Text = "PKR " + _LocalItem.Sum(p => p.total_price).ToString("0.00");
                if (_LocalItem.Sum(p => p.total_price) <= 1000 && _LocalItem.Sum(p => p.total_price) > 1)
                {
                    shippingcharges.Text = "PKR 200.00";
                }
                else
                {
                    shippingcharges.Text = "PKR 0.00";
                }
                    var first = totalsummary.Text.Substring(4);
                    var second = shippingcharges.Text;
                    second = second.Substring(4);

                    var final = Convert.ToDecimal(first) + Convert.ToDecimal(second);

                    totalpayable.Text = "PKR " + final.ToString(("0.00"));
                    // Along with the checkout controls, this path also hides firstline when the
                    // cart ends up empty.
                    if (_LocalItem.Count == 0)
                        {
                            Setings.Count = 0;
                            checkoutbtn.IsVisible = false;
                            checkoutbtnimage.IsVisible = false;
                            firstline.IsVisible = false;
                            checkoutt.IsVisible = false;
                        }
                    }
                }
            catch (Exception ex)
            {
                // As in Button_Clicked, the error message is stored in a local and the page stays
                // as it was last rendered.
                var s = ex.Message;
            }
        }
    }
}
