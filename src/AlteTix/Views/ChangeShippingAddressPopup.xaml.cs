/*
 * Edits an existing shipping address in a popup. The constructor fills the form from the caller's
 * values and stores the address id in the shared Setings.addressId. The city entries swap a picker
 * in for a read-only label. The submit handler checks each field in turn, copies the form into a
 * tblShippingAddress and sends it as a JSON PUT, reading the stored id back for both the body and
 * the URL. On success the popup closes; otherwise an alert is shown and the form becomes usable
 * again.
 */
using AlteTix.Helpers;
using AlteTix.Model;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeShippingAddressPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Created once per popup and reused by every submit, so each submit overwrites its fields
        /// instead of building a new object.
        /// </summary>
        tblShippingAddress adress = new tblShippingAddress();
        /// <summary>
        /// Accepts only letters and spaces. An empty string also matches, so callers check for a
        /// non-empty name first.
        /// </summary>
        Regex r = new Regex("^[a-zA-Z ]*$");
        string EmailPattern = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";

        public ChangeShippingAddressPopup(int addressid, string FirstName, string LastName, int CityCode, string Email, string Mobileno, string Address)
        {
            InitializeComponent();
            Setings.addressId = addressid;
            firstnameshipping.Text = FirstName;
            lastnameshipping.Text = LastName;
            // Only codes 193 and 276 are mapped to names. Any other code leaves the city text as
            // the markup set it, so the user may have to pick a city before submitting.
            if(CityCode == 193)
            {
                citytext.Text = "Islamabad";
            }
            else if(CityCode == 276)
            {
                citytext.Text = "Rawalpindi";
            }
            emailshipping.Text = Email;
            contactshipping.Text = Mobileno;
            addresslshipping.Text = Address;
        }

        private void Handle_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            // The picked item's text is later compared against exact city names to pick a code, so
            // picker items must spell them the same way.
            citytext.Text = cityshipping.SelectedItem.ToString();
            cityshipping.IsVisible = false;
            citylabel.IsVisible = true;
        }
        private async void contact_TextChanged(object sender, TextChangedEventArgs e)
        {
             var c = contactshipping.Text.Length;
        }
        private void Handle_Unfocused_1(object sender, FocusEventArgs e)
        {
            cityshipping.IsVisible = false;
        }
        private void Handle_Focused_2(object sender, FocusEventArgs e)
        {
            

            // Showing and focusing the picker is queued to the main thread rather than done inside
            // the focus event itself.
            Device.BeginInvokeOnMainThread(() =>
            {
                cityshipping.IsVisible = true;
                cityshipping.Focus();
            });



        }
        private async void billingbtn_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {

                    // Names are optional: a blank name skips the check, but any text must be at
                    // least three letters or spaces.
                    if(!string.IsNullOrEmpty(firstnameshipping.Text) && firstnameshipping.Text.Length > 0)
                    {
                        if(firstnameshipping.Text.Length < 3 || !r.IsMatch(firstnameshipping.Text))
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
                    // A city is required, whether it came from the constructor's mapping or from
                    // the picker.
                    if (string.IsNullOrEmpty(citytext.Text))
                    {
                        await DisplayAlert("City", "Please select City from list", "Ok");
                        return;
                    }
                    
                    if (emailshipping.Text == null || !Regex.IsMatch(emailshipping.Text, EmailPattern, RegexOptions.IgnoreCase))
                    {
                        await DisplayAlert("Email", "Please write proper email", "Ok");
                        return;
                    }
                    // Only the length is checked: "311-1234567" is 11 characters and passes, and
                    // no digit pattern is enforced.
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
                    // The button stays disabled while the request runs so it cannot be sent twice.
                    // The finally block turns it back on.
                    billingbtn.IsEnabled = false;
                    activity.IsVisible = true;
                    activity.IsRunning = true;
                    adress.intUserCode = Convert.ToInt32(Setings.userid);
                    adress.strFirstName = firstnameshipping.Text;
                    adress.strAddress = addresslshipping.Text;
                    adress.strLastName = lastnameshipping.Text;
                    // The city code is set only for these two names. For any other text,
                    // intCityCode keeps the value the shared object already held.
                    if (citytext.Text == "Rawalpindi")
                    {
                        adress.intCityCode = "276";
                    }
                    else if (citytext.Text == "Islamabad")
                    {
                        adress.intCityCode = "193";
                    }
                    adress.strEmail = emailshipping.Text;
                    adress.strMobileNo = contactshipping.Text;
                    adress.intId = Setings.addressId;
                    // This using declaration disposes the client when the try block ends.
                    using var httpClient = new HttpClient();

                    var _obj = Newtonsoft.Json.JsonConvert.SerializeObject(adress);

                    HttpContent content = new StringContent(_obj);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // The id goes both into the body's intId and onto the route, e.g. ApiUrl +
                    // "/api/tblShippingAddresses/42".
                    var response = await httpClient.PutAsync(Setings.ApiUrl + "/api/tblShippingAddresses/" + Setings.addressId, content);

                    Console.WriteLine(response.IsSuccessStatusCode);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("", "Update successfully" , "OK");
                        // The finally block still runs after the popup closes and resets the
                        // spinner and button.
                        await Navigation.PopPopupAsync();

                    }
                    else
                    {
                        await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                        activity.IsVisible = false;
                        activity.IsRunning = false;
                    }

                }
                catch (Exception x)
                {
                    var y = x.Message;
                    // Any exception from building or sending the request ends up here with a
                    // generic alert.
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                }
                finally
                {
                    // This runs on every path inside the connected branch, including the early
                    // returns from validation, so the button is always re-enabled.
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                    billingbtn.IsEnabled = true;
                }
            }
            else
            {
                // When there is no connection, no request is made and the button state is left
                // unchanged.
                await DisplayAlert("Message", "Please check your internet connection", "ok");
                activity.IsVisible = false;
                activity.IsRunning = false;
            }
        }
        
    }
}
