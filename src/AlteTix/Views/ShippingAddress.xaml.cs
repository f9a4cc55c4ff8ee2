/*
 * Lets the user pick a saved shipping address or save a new one, then go on to payment. OnGetList
 * loads the user's addresses from the web API into the list. Two radio images switch between the
 * saved-address list and the new-address form, and two buttons swap with them: billingbtn2 goes on
 * to Payment and billingbtn posts the new address. A tapped list row, or a new address after a
 * successful save, is written into the shared Setings values. Most handlers set the same handful
 * of visibility flags, so the page's mode lives in the controls themselves.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;

using AlteTix.Helpers;
using AlteTix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingAddress : ContentPage
	{
       
		/// <summary>
		/// One instance is reused for every save, so fields not reassigned on a later submit keep
		/// their earlier values.
		/// </summary>
		tblShippingAddress adress = new Model.tblShippingAddress();

        /// <summary>
        /// Matches only ASCII letters and spaces; "Ann Lee" passes, while "O'Neil" or "José" fail.
        /// </summary>
        Regex r = new Regex("^[a-zA-Z ]*$");
        string EmailPattern = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
        /// <summary>
        /// Default constructor starts in saved-address mode and begins loading the list.
        /// </summary>
        public ShippingAddress ()
		{
			InitializeComponent ();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
            billingbtn2.IsVisible = true;
            billingbtn.IsVisible = false;
            // OnGetList is async void and not awaited, so the constructor returns before the list
            // arrives.
            OnGetList();
        }
        /// <summary>
        /// Copies the picked city into the citytext label and hides the picker again;
        /// billingbtn_Clicked reads the city from citytext, not from the picker.
        /// </summary>
        private void Handle_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            citytext.Text = cityshipping.SelectedItem.ToString();
            cityshipping.IsVisible = false;
            citylabel.IsVisible = true;
        }

        private void Handle_Unfocused_1(object sender, FocusEventArgs e)
        {
            cityshipping.IsVisible = false;
        }

        /// <summary>
        /// Showing and focusing the picker is posted to the main thread so it runs after the
        /// current focus event finishes.
        /// </summary>
        private void Handle_Focused_2(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                cityshipping.IsVisible = true;
                cityshipping.Focus();
            });
        }

        /// <summary>
        /// Prefills the address entry with the given text and, unlike the default constructor, does
        /// not load the saved list; billingbtn2 then accepts that text as-is.
        /// </summary>
        public ShippingAddress(string shippingaddress)
        {
            InitializeComponent();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#01afe1");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
            EntryAddress.Text = shippingaddress;
            billingbtn2.IsVisible = true;
            billingbtn.IsVisible = false;
        }

        /// <summary>
        /// GETs the user's addresses, binds them to lst, and switches to saved-address mode when at
        /// least one exists; with none, it only shows a prompt.
        /// </summary>
        protected async void OnGetList()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    activity.IsRunning = true;
                    activity.IsVisible = true;
                    using var httpClient = new HttpClient();
                    // The user id is appended to the path, so a userid of 5 requests
                    // /api/tblShippingAddresses/5.
                    var Content = await httpClient.GetStringAsync(Setings.ApiUrl + "/api/tblShippingAddresses/" + Setings.userid);
                    var post = new ObservableCollection<tblShippingAddress>(JsonConvert.DeserializeObject<List<tblShippingAddress>>(Content));
                    lst.ItemsSource = post;
                    if (post.Count == 0)
                    {
                        await DisplayAlert("", "Please Add New Shipping Address", "OK");
                        EntryAddress.Unfocus();
                    }
                    else
                    {
                        billingbtn2.IsVisible = true;
                        billingbtn.IsVisible = false;
                        lst.IsVisible = true;
                        radioButton1.Source = "radioBtn.png";
                        radioButton2.Source = "unRadioBtn.png";
                        addressbilling.IsVisible = false;
                        billingbtn2.IsVisible = true;
                    }
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    await DisplayAlert("Alert", "Something went wrong in loading address. Please try again", "Ok");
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
        /// Runs on every appearance, including coming back from Payment, so the save button is
        /// hidden again even if the new-address form was left open.
        /// </summary>
        protected async override void OnAppearing()
        {
            billingbtn2.IsVisible = true;
            billingbtn.IsVisible = false;

            base.OnAppearing();
        }

        /// <summary>
        /// First radio: back to saved addresses, and reloads the list from the server.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            radioButton1.Source = "radioBtn.png";
            radioButton2.Source = "unRadioBtn.png";
            billingbtn2.IsVisible = true;
            billingbtn.IsVisible = false;
            addressbilling.IsVisible = false;
            OnGetList();
        }

        /// <summary>
        /// The address entry works as a trigger, not a text field: focusing clears it, drops focus
        /// and reloads the list, so a row must be tapped again before billingbtn2 will proceed.
        /// </summary>
        private async void Entry_Focused(object sender, FocusEventArgs e)
        {
            EntryAddress.Text = "";
            EntryAddress.Unfocus();
            OnGetList();
        }

        /// <summary>
        /// Copies the tapped row into EntryAddress and the shared Setings values, then hides the
        /// list.
        /// </summary>
        private async void lst_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var post = (tblShippingAddress)e.Item;
            EntryAddress.Text = post.strAddress;
            Setings.addressId = post.intId;
            Setings.firstname = post.strFirstName;
            Setings.address = post.strAddress;
            Setings.contact = post.strMobileNo;
            Setings.email = post.strEmail;
            lst.IsVisible = false;
        }

        /// <summary>
        /// Second radio: opens the new-address form, clears the selected address and shows the save
        /// button instead of the proceed button.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            try
            {
                EntryAddress.Text = "";
                radioButton1.Source = "unRadioBtn.png";
                radioButton2.Source = "radioBtn.png";
                addressbilling.IsVisible = true;
                EntryAddress.Text = null;
                billingbtn2.IsVisible = false;
                billingbtn.IsVisible = true;
                lst.IsVisible = false;
                EntryAddress.IsEnabled = true;

            }
            catch(Exception ex)
            {
                var msg = ex.Message;
            }
           
        }

        /// <summary>
        /// EntryAddress is only filled by a list tap or the string constructor, so this blocks
        /// going on until an address is chosen.
        /// </summary>
        private async void billingbtn2_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(EntryAddress.Text))
            {
                await DisplayAlert("", "Please select shipping address", "ok");
            }
            else
            { 
                await Navigation.PushAsync(new Payment());             
            }
        }

        /// <summary>
        /// Validates the form, posts it as a new address, and on success returns to saved-address
        /// mode.
        /// </summary>
        private async void billingbtn_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                { 
                    #region Validation
                    // First and last name are optional: they are checked only when not empty, and
                    // then need at least 3 characters that match r, so "Al" is rejected.
                    if (!string.IsNullOrEmpty(firstnameshipping.Text) && firstnameshipping.Text.Length > 0)
                    {
                        if (firstnameshipping.Text.Length < 3 || !r.IsMatch(firstnameshipping.Text))
                        {
                            await DisplayAlert("First Name", "Please enter proper First Name with minimum 3 characters", "Ok");

                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(lastnameshipping.Text) && lastnameshipping.Text.Length > 0)
                    {
                        if (lastnameshipping.Text.Length < 3 || !r.IsMatch(lastnameshipping.Text))
                        {
                            await DisplayAlert("Last Name", "Please enter proper Last Name with minimum 3 characters", "Ok");

                            return;
                        }
                    } 
                    if (string.IsNullOrEmpty(citytext.Text))
                    {
                        await DisplayAlert("City", "Please select City from list", "Ok");
                        return;
                    }
                    // Email is required and matched case-insensitively against EmailPattern.
                    if (emailshipping.Text == null || !Regex.IsMatch(emailshipping.Text, EmailPattern, RegexOptions.IgnoreCase))
                    {
                        await DisplayAlert("Email", "Please write proper email", "Ok");

                        return;
                    }
                    // Only length is checked: "311-1234567" is 11 characters and passes, as would
                    // any other 11-character text.
                    if (contactshipping.Text == null || contactshipping.Text.Length < 11)
                    {
                        await DisplayAlert("Phone No", "Please write phone no in correct format like this - 311-1234567", "Ok");
                        return;
                    }
                    if (string.IsNullOrEmpty(addresslshipping.Text) || addresslshipping.Text.Length < 3)
                    {
                        await DisplayAlert("Address", "Please write proper Address", "Ok");
                        return;
                    }
                    #endregion
                    // Disabling the button stops a second submit while the POST runs; finally
                    // enables it again.
                    billingbtn.IsEnabled = false;
                    activity.IsVisible = true;
                    activity.IsRunning = true;

                    // If userid can't be converted to an integer, the exception goes to the catch
                    // below.
                    adress.intUserCode = Convert.ToInt32(Setings.userid);
                    adress.strFirstName = firstnameshipping.Text;
                    adress.strAddress = addresslshipping.Text;
                    adress.strLastName = lastnameshipping.Text;
                    // Only these two city names set intCityCode; for any other name the reused
                    // adress keeps its previous code.
                    if(citytext.Text== "Rawalpindi")
                    {
                        adress.intCityCode = "276";
                    }
                    else if(citytext.Text == "Islamabad")
                    {
                        adress.intCityCode = "193";
                    }
                    adress.strEmail = emailshipping.Text;
                    adress.strMobileNo = contactshipping.Text;

                    using var httpClient = new HttpClient();
                    // The whole adress object is serialized to JSON as the request body.
                    HttpContent data = new StringContent(JsonConvert.SerializeObject(adress));
                    data.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    using var response1 = await httpClient.PostAsync(Setings.ApiUrl + "/api/tblShippingAddresses", data);
                    Console.WriteLine(response1.IsSuccessStatusCode);
                    // On success the list is not reloaded and EntryAddress stays empty, so the new
                    // address shows up only after the next OnGetList call.
                    if (response1.IsSuccessStatusCode)
                    {
                        radioButton1.Source = "radioBtn.png";
                        radioButton2.Source = "unRadioBtn.png";
                        addressbilling.IsVisible = false;
                        billingbtn2.IsVisible = true;
                        billingbtn.IsVisible = false;
                        await DisplayAlert("Registration", "Registration Data Successfully Inserted", "Okay");
                        // Setings are updated only after the user dismisses the success alert.
                        Setings.firstname = firstnameshipping.Text;
                        Setings.address = addresslshipping.Text;
                        Setings.contact = contactshipping.Text;
                        Setings.email = emailshipping.Text;
                      
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                }
                finally
                {
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                    billingbtn.IsEnabled = true;
                }
            }
            else
            {
                // Offline: nothing is validated or sent.
                await DisplayAlert("Message", "Please check your internet connection", "ok");
                activity.IsVisible = false;
                activity.IsRunning = false;
            }
        }

        private async void contact_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
       
        }

      

        /// <summary>
        /// Each list row's button carries its row item as CommandParameter; intCityCode is stored
        /// as a string and converted to int for the edit popup.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {            
            tblShippingAddress gm = (tblShippingAddress)((Button)sender).CommandParameter;
            await this.Navigation.PushPopupAsync(new ChangeShippingAddressPopup(gm.intId, gm.strFirstName, gm.strLastName, Convert.ToInt32(gm.intCityCode), gm.strEmail, gm.strMobileNo, gm.strAddress));
        }

        /// <summary>
        /// Focus is dropped at once so the text acts as a tap target; it sets the same flags as
        /// TapGestureRecognizer_Tapped_1 except that EntryAddress is not re-enabled.
        /// </summary>
        private void newaddressText_Focused(object sender, FocusEventArgs e)
        {
            newaddressText.Unfocus();
            try
            {
                radioButton1.Source = "unRadioBtn.png";
                radioButton2.Source = "radioBtn.png";
                addressbilling.IsVisible = true;
                EntryAddress.Text = null;
                billingbtn2.IsVisible = false;
                billingbtn.IsVisible = true;
                lst.IsVisible = false;
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
            }
        }

        /// <summary>
        /// Pushes a new Home page onto the navigation stack rather than popping back to an existing
        /// one.
        /// </summary>
        private  async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Home());
        }

        private  async void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
           
        }
    }
}
