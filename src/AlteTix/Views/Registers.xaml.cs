/*
 * Drives a patient self-registration page: it loads a city list, reveals hidden pickers when their
 * read-only text fields get focus, and checks the form field by field before it posts anything. A
 * four-digit code is made once per page in the constructor, kept in Setings.RandomNumber, sent to
 * the user's phone and email by Handle_Clicked, and compared on submit by Handle_Tapped.
 * Handle_Tapped first asks the server whether a 15-character CNIC is already registered, then
 * posts the patient, then requests a password-grant token with the returned credentials. The
 * profile from that token reply goes into Setings, and a stored access token sends the user to
 * Home.
 */
using Newtonsoft.Json.Linq;
using AlteTix.Helpers;
using AlteTix.Model;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace AlteTix.Views
{
    public partial class Registers : ContentPage
    {
        /// <summary>
        /// Reused across submit attempts, so any code field that no branch sets keeps the value it
        /// had before (0 on the first try).
        /// </summary>
        public tblPatient users = new tblPatient();
        /// <summary>
        /// Cache of the last city list from OnGetCities; Handle_TextChanged filters this list
        /// rather than querying the server again.
        /// </summary>
        List<tblCity> cities = new List<tblCity>();
        string EmailPattern = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
        /// <summary>
        /// Allows only ASCII letters and spaces, so "Ali Khan" matches but "O'Neil" does not; it
        /// also matches empty text, which is why the callers test for empty separately.
        /// </summary>
        Regex r = new Regex("^[a-zA-Z ]*$");
        /// <summary>
        /// Reused by each Handle_Clicked call, which overwrites Code and email before serializing
        /// it.
        /// </summary>
        EmailModel emailModel = new EmailModel();

        public Registers()
        {
            InitializeComponent();

            // Forces capital letters on the keyboards of the free-text name, email and address
            // entries.
            firstname.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            middlename.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            lastname.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            fathername.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            email.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            addresstext.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
            // Keeps the push token current for this device: the handler stores later refreshes,
            // and the line after it stores the current token straight away, with null replaced by
            // an empty string. Android goes to AndroidToken and every other platform goes to
            // IOSToken.
            if (Device.RuntimePlatform == "Android")
            {
                CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Setings.AndroidToken = p.Token ?? "";
                    });
                };
                Setings.AndroidToken = CrossFirebasePushNotification.Current.Token ?? "";
            }
            else
            {
                CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Setings.IOSToken = p.Token ?? "";
                    });
                };
                Setings.IOSToken = CrossFirebasePushNotification.Current.Token ?? "";
            }
            // The navigation bar is shown only on iOS.
            if (Device.RuntimePlatform == "iOS")
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // The code is generated once per page instance, so Handle_Clicked and Handle_Tapped
            // both read this same value until a new Registers page replaces it.
            Setings.RandomNumber = NewVerificationCode();
            // Stops a future birth date from being picked.
            dob.MaximumDate = DateTime.Today;
            // Async void call that returns at its first await; the city list fills in later.
            OnGetCities();
        }
        /// <summary>
        /// Returns a four-digit code in the range 1000 to 9998. A random 32-bit value is reduced
        /// modulo 8999 to 0..8998 and then offset by 1000; a random value of 9000 gives 9000 % 8999
        /// = 1, so the code is 1001.
        /// </summary>
        static int NewVerificationCode()
        {
            byte[] bytes = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return 1000 + (int)(BitConverter.ToUInt32(bytes, 0) % 8999);
        }
        /// <summary>
        /// Filters the city list as the user types. Empty text restores the whole cached list in
        /// the order the server sent it, not the strName order that OnGetCities applies.
        /// </summary>
        async void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                city.ItemsSource = new ObservableCollection<tblCity>(cities);
            }
            else
            {
                // A display name is kept when it contains the typed text after both are
                // lower-cased, or after both are upper-cased, which makes the substring match
                // case-insensitive; typing "lah" keeps a name such as "Lahore".
                city.ItemsSource = new ObservableCollection<tblCity>(cities.Where(x => x.strDisplayName.ToLowerInvariant().Contains(e.NewTextValue.ToLowerInvariant()) || x.strDisplayName.ToUpperInvariant().Contains(e.NewTextValue.ToUpperInvariant())));
            }

        }
        /// <summary>
        /// Downloads all cities, replaces the cities cache and binds the list sorted by strName. It
        /// runs from the constructor and again on every focus of the city field, so each focus
        /// fetches the list anew.
        /// </summary>
        protected async void OnGetCities()
        {
            try
            {
                // When offline, only an alert is shown and both the cache and the list stay as
                // they were.
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        var jsonModel = await client.GetStringAsync(Setings.ApiUrl + "/api/GetCities");
                        cities = Newtonsoft.Json.JsonConvert.DeserializeObject<List<tblCity>>(jsonModel);
                        ObservableCollection<tblCity> details1 = new ObservableCollection<tblCity>(cities);
                        city.ItemsSource = details1.OrderBy(x => x.strName).ToList();
                    }
                    catch (Exception ex)
                    {
                        string temp = ex.Message;
                        await DisplayAlert("Message", "Something went wrong to retrieve cities. Please try later", "Ok");
                    }
                    finally
                    {
                        // The spinner is stopped whether or not the download worked.
                        this.activity.IsRunning = false;
                    }
                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }
            catch (WebException e)
            {
                string temp = e.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        /// <summary>
        /// Submit handler. With a connection it runs the CNIC duplicate check and then the field
        /// checks in a fixed order, showing only the first failure. When every field passes and the
        /// entered code equals Setings.RandomNumber, it inserts the patient, logs in with the
        /// credentials the server returns, and fills Setings with the profile from the token reply.
        /// </summary>
        async void Handle_Tapped(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The duplicate check runs only for a CNIC of exactly 15 characters; an empty CNIC
                // skips it and a shorter one is rejected further down.
                if (!string.IsNullOrEmpty(cnic.Text) && cnic.Text.Length == 15)
                {
                    try
                    {
                        var postData = new List<KeyValuePair<string, string>>();
                        postData.Add(new KeyValuePair<string, string>("strNIC", cnic.Text));
                        HttpContent content = new FormUrlEncodedContent(postData);
                        HttpResponseMessage httpResponse;
                        string respStr;
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/api/MobileValidation");
                        request.Content = content;
                        HttpClient client = new HttpClient();
                        httpResponse = await client.SendAsync(request);
                        respStr = await httpResponse.Content.ReadAsStringAsync();


                        JObject jResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(respStr);
                        var Message = jResponse.Value<string>("Message");
                        // The server reports an existing patient with this exact message text, so
                        // a match stops registration. Any exception during the check also ends the
                        // handler after an alert.
                        if (Message == "Validation Successfull")
                        {
                            await DisplayAlert("CNIC", "A patient with same CNIC already registered.", "Ok");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        string temp = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                        return;
                    }


                }
                // The title, gender, DOB, marital status and city text fields are filled only by
                // their pickers or list, so an empty one means nothing was chosen.
                if (string.IsNullOrEmpty(titletext.Text))
                {
                    await DisplayAlert("Title", "Please select Title from list", "Ok");
                }
                else if (string.IsNullOrEmpty(firstname.Text) || firstname.Text.Length < 3 || !(r.IsMatch(firstname.Text)))
                {
                    // First name is required: at least 3 characters, letters and spaces only.
                    await DisplayAlert("First Name", "Please enter proper First Name with minimum 3 characters", "Ok");
                }
                else if (!string.IsNullOrEmpty(middlename.Text) && firstname.Text.Length > 0 && (middlename.Text.Length < 3 || !(r.IsMatch(middlename.Text))))
                {
                    // Middle name is optional: empty passes, and anything entered must have 3 or
                    // more letters and spaces.
                    await DisplayAlert("Middle Name", "Please enter proper Middle Name with minimum 3 characters", "Ok");
                }
                else if (!string.IsNullOrEmpty(lastname.Text) && lastname.Text.Length > 0 && (lastname.Text.Length < 3 || !(r.IsMatch(lastname.Text))))
                {
                    // Last name follows the same optional rule as middle name.
                    await DisplayAlert("Last Name", "Please enter proper Last Name with minimum 3 characters", "Ok");
                }
                else if (string.IsNullOrEmpty(fathername.Text) || fathername.Text.Length < 3 || !(r.IsMatch(fathername.Text)))
                {
                    // Father name is required and follows the first-name rule.
                    await DisplayAlert("Father Name", "Please enter proper Father Name with minimum 3 characters", "Ok");
                }
                else if (email.Text == null || !Regex.IsMatch(email.Text, EmailPattern, RegexOptions.IgnoreCase))
                {
                    // Email is required and must match EmailPattern, ignoring case.
                    await DisplayAlert("Email", "Please write proper email", "Ok");
                }
                else if (string.IsNullOrEmpty(gendertext.Text))
                {
                    await DisplayAlert("Gender", "Please select Gender from list", "Ok");
                }
                else if (string.IsNullOrEmpty(dobtext.Text))
                {
                    await DisplayAlert("DOB", "Please select DOB from list", "Ok");
                }
                else if (string.IsNullOrEmpty(addresstext.Text) || addresstext.Text.Length < 3)
                {
                    // Address needs at least 3 characters of any kind.
                    await DisplayAlert("Address", "Please write proper Address", "Ok");
                }
                else if (!string.IsNullOrEmpty(cnic.Text) && cnic.Text.Length > 0 && cnic.Text.Length < 15)
                {
                    // A non-empty CNIC shorter than 15 characters is rejected; an empty CNIC
                    // passes.
                    await DisplayAlert("CNIC", "Please enter proper CNIC", "Ok");
                }
                else if (string.IsNullOrEmpty(maritalstatustext.Text))
                {
                    await DisplayAlert("Marital Status", "Please select Marital Status from list", "Ok");
                }
                else if (!string.IsNullOrEmpty(husbandname.Text) && husbandname.Text.Length > 0 && (husbandname.Text.Length < 3 || !(r.IsMatch(husbandname.Text))))
                {
                    // Husband name is optional and, when present, follows the middle-name rule.
                    await DisplayAlert("Husband Name", "Please enter proper Husband Name with minimum 3 characters", "Ok");
                }
                else if (string.IsNullOrEmpty(citytext.Text))
                {
                    // citytext is set only by Handle_ItemTapped after the city code lookup
                    // succeeds, so passing this check also means Setings.citycode and provincecode
                    // were set by that lookup.
                    await DisplayAlert("City", "Please select City from list", "Ok");
                }
                else if (contact.Text == null || contact.Text.Length < 11)
                {
                    // Needs at least 11 characters, the length of the example "311-1234567".
                    await DisplayAlert("Phone No", "Please write phone no in correct format like this - 311-1234567", "Ok");
                }
                else if (verificationcode.Text == Setings.RandomNumber.ToString())
                {
                    // Disabled while the requests are awaited so a second tap cannot submit twice;
                    // the finally block turns it back on on every path.
                    this.registerbtn.IsEnabled = false;
                    try
                    {
                        this.activity.IsVisible = true;
                        this.activity.IsRunning = true;
                        users.dtmRegistration = DateTime.Now;
                        // Title codes: Dr 1, Mr 2, Ms 3, Miss 4, Mrs 5, Prof 6. "Dr" sets 1 in the
                        // first if, and the else-if chain after it does not change that.
                        if (title.SelectedItem.ToString() == "Dr")
                        {
                            users.intTitleCode = 1;
                        }
                        if (title.SelectedItem.ToString() == "Mr")
                        {
                            users.intTitleCode = 2;
                        }
                        else if (title.SelectedItem.ToString() == "Ms")
                        {
                            users.intTitleCode = 3;
                        }
                        else if (title.SelectedItem.ToString() == "Miss")
                        {
                            users.intTitleCode = 4;
                        }
                        else if (title.SelectedItem.ToString() == "Mrs")
                        {
                            users.intTitleCode = 5;
                        }
                        else if (title.SelectedItem.ToString() == "Prof")
                        {
                            users.intTitleCode = 6;
                        }

                        // Gender codes: Male 1, Female 2, Other 3, "Unknow" 4.
                        if (gender.SelectedItem.ToString() == "Male")
                        {
                            users.intGenderCode = 1;
                        }
                        else if (gender.SelectedItem.ToString() == "Female")
                        {
                            users.intGenderCode = 2;
                        }
                        else if (gender.SelectedItem.ToString() == "Other")
                        {
                            users.intGenderCode = 3;
                        }
                        else if (gender.SelectedItem.ToString() == "Unknow")
                        {
                            users.intGenderCode = 4;
                        }
                        users.strFirstName = firstname.Text;
                        users.strFatherName = fathername.Text;
                        // Optional names and the CNIC are stored as empty strings instead of null,
                        // because the form fields below call ToString on them.
                        if (husbandname.Text == null)
                        {
                            users.strHusbandName = "";
                        }
                        else
                        {
                            users.strHusbandName = husbandname.Text;
                        }
                        if (middlename.Text == null)
                        {
                            users.strMiddleName = "";
                        }
                        else
                        {
                            users.strMiddleName = middlename.Text;
                        }
                        if (lastname.Text == null)
                        {
                            users.strLastName = "";
                        }
                        else
                        {
                            users.strLastName = lastname.Text;
                        }
                        // Pieces are joined with single spaces, so a missing middle name leaves
                        // two spaces between first and last name.
                        users.strDisplayName = (firstname.Text + " " + middlename.Text + " " + lastname.Text);
                        // Formatting to yyyy-MM-dd and parsing it back keeps only the calendar
                        // date, at midnight.
                        users.dtBirth = Convert.ToDateTime(dob.Date.ToString("yyyy-MM-dd"));
                        if (cnic.Text == null)
                        {
                            users.strNIC = "";
                        }
                        else
                        {
                            users.strNIC = cnic.Text;
                        }
                        // Marital status codes 1 to 8 follow the picker text from "Single" to
                        // "Unknow".
                        if (maritalstatus.SelectedItem.ToString() == "Single")
                        {
                            users.intMaritalStatusCode = 1;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Married")
                        {
                            users.intMaritalStatusCode = 2;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Widowed")
                        {
                            users.intMaritalStatusCode = 3;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Divorced")
                        {
                            users.intMaritalStatusCode = 4;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Seperated")
                        {
                            users.intMaritalStatusCode = 5;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Living Together")
                        {
                            users.intMaritalStatusCode = 6;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Domestic Partner")
                        {
                            users.intMaritalStatusCode = 7;
                        }
                        else if (maritalstatus.SelectedItem.ToString() == "Unknow")
                        {
                            users.intMaritalStatusCode = 8;
                        }
                        users.strMobileNo1 = contact.Text;
                        // City and province codes come from Setings, where the latest
                        // Handle_ItemTapped lookup left them.
                        users.intCityCode = Setings.citycode;
                        users.intProvinceCode = Setings.provincecode;
                        users.strEmail = email.Text;
                        users.strAddress = addresstext.Text;
                        // Every value goes as form-encoded text, and dates use the current
                        // culture's default DateTime format.
                        var postData = new List<KeyValuePair<string, string>>();
                        postData.Add(new KeyValuePair<string, string>("intTitleCode", users.intTitleCode.ToString()));
                        postData.Add(new KeyValuePair<string, string>("dtmRegistration", DateTime.Now.ToString()));
                        postData.Add(new KeyValuePair<string, string>("intGenderCode", users.intGenderCode.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strFirstName", users.strFirstName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strMiddleName", users.strMiddleName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strLastName", users.strLastName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strDisplayName", users.strDisplayName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strFatherName", users.strFatherName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strHusbandName", users.strHusbandName.ToString()));
                        postData.Add(new KeyValuePair<string, string>("dtBirth", Convert.ToDateTime(dob.Date.ToString("yyyy-MM-dd")).ToString()));
                        postData.Add(new KeyValuePair<string, string>("strNIC", users.strNIC.ToString()));
                        postData.Add(new KeyValuePair<string, string>("intMaritalStatusCode", users.intMaritalStatusCode.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strMobileNo1", users.strMobileNo1.ToString()));
                        postData.Add(new KeyValuePair<string, string>("inCityCode", users.intCityCode.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strEmail", users.strEmail.ToString()));
                        postData.Add(new KeyValuePair<string, string>("strAddress", users.strAddress.ToString()));
                        postData.Add(new KeyValuePair<string, string>("intProvinceCode", users.intProvinceCode.ToString()));
                        HttpContent content = new FormUrlEncodedContent(postData);
                        HttpResponseMessage httpResponse;
                        string respStr;
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/api/InsertPatient");
                        request.Content = content;
                        HttpClient client = new HttpClient();
                        httpResponse = await client.SendAsync(request);
                        respStr = await httpResponse.Content.ReadAsStringAsync();
                        JObject jResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(respStr);
                        // A null username in the insert reply means the insert gave no account,
                        // which leads to the failure branch below.
                        Setings.Username = jResponse.Value<string>("username");
                        Setings.Password = jResponse.Value<string>("password");
                        if (Setings.Username != null)
                        {
                            var postload = new List<KeyValuePair<string, string>>();
                            postload.Add(new KeyValuePair<string, string>("username", Setings.Username));
                            postload.Add(new KeyValuePair<string, string>("password", Setings.Password));
                            postload.Add(new KeyValuePair<string, string>("grant_type", "password"));
                            HttpContent content1 = new FormUrlEncodedContent(postload);
                            HttpResponseMessage httpResponse1;
                            string respStr1;
                            // Uses the returned credentials for a password-grant token request,
                            // the same request checkLogin makes.
                            HttpRequestMessage request1 = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/Token");
                            request1.Content = content1;
                            HttpClient client1 = new HttpClient();
                            httpResponse1 = await client1.SendAsync(request1);
                            respStr1 = await httpResponse1.Content.ReadAsStringAsync();
                            JObject jResponse1 = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(respStr1);
                            Setings.AccessToken = jResponse1.Value<string>("access_token");
                            Setings.DisplayName = jResponse1.Value<string>("displayname");
                            Setings.userid = jResponse1.Value<string>("userid");
                            Setings.Mobile = jResponse1.Value<string>("mobile");
                            // The mobile number is parsed as an unsigned integer and regrouped as
                            // three digits, a hyphen and seven digits; "03111234567" becomes
                            // 3111234567 and then "311-1234567".
                            Setings.Mobile = string.Format("{0:###-#######}", Convert.ToUInt64(Setings.Mobile));
                            Setings.mrno = jResponse1.Value<string>("mrno");
                            Setings.fathername = jResponse1.Value<string>("fathername");
                            Setings.husbandname = jResponse1.Value<string>("husbandname");
                            // The date of birth is read as a DateTime from the reply and stored as
                            // dd-MM-yyyy text.
                            Setings.dob = jResponse1.Value<DateTime>("dob").ToString("dd-MM-yyyy");
                            Setings.cnic = jResponse1.Value<string>("cnic");
                            Setings.address = jResponse1.Value<string>("address");
                            Setings.email = jResponse1.Value<string>("email");
                            // Only a returned access token counts as logged in; without it the
                            // user stays on this page.
                            if (Setings.AccessToken != null)
                            {
                                await DisplayAlert("Register Successful", "Your are sucessfully registered and logged in\nYour medical record no - " + Setings.Username + "\nYour password - " + Setings.Password, "Ok");
                                await this.Navigation.PushAsync(new AlteTix.Views.Home());
                            }
                            else
                            {
                                await DisplayAlert("Login failed", "Something went wrong, kindly try again", "Ok", "Cancel");
                            }
                        }
                        else
                        {
                            // When the insert gives no username, the user is moved to the login
                            // page after the alert.
                            await DisplayAlert("Registration failed", "Something went wrong, kindly try again", "Ok", "Cancel");
                            this.registerbtn.IsEnabled = true;
                            await this.Navigation.PushAsync(new AlteTix.Views.MainLogin());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the insert, the token request or the profile parsing
                        // is shown to the user with its raw message.
                        string temp = ex.Message;
                        await DisplayAlert("Message", ex.Message, "Ok");
                        this.registerbtn.IsEnabled = true;

                    }
                    finally
                    {
                        this.activity.IsVisible = false;
                        this.activity.IsRunning = false;
                        this.registerbtn.IsEnabled = true;
                    }
                }
                else
                {
                    // A wrong code only alerts; Setings.RandomNumber keeps its value, so the same
                    // code can be typed again.
                    await DisplayAlert("Verification Failed", "Verification Code not matched", "Ok");
                    this.registerbtn.IsEnabled = true;
                }

            }
            else
            {
                await DisplayAlert("Message", "Please check your internet connection", "Ok");
                this.registerbtn.IsEnabled = true;

            }

        }
        /// <summary>
        /// Sends the page's verification code. It checks the phone length and the email pattern,
        /// asks the user to confirm the number, then sends the code twice: as form data with the
        /// phone number, then as JSON with the email.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            if (contact.Text == null || contact.Text.Length < 11)
            {
                await DisplayAlert("Phone No", "Please write phone no in correct format like this - 311-1234567", "Ok");
            }
            else if (email.Text == null || !Regex.IsMatch(email.Text, EmailPattern, RegexOptions.IgnoreCase))
            {
                await DisplayAlert("Email", "Please write proper email", "Ok");
            }
            else if (await DisplayAlert("", "Are you sure to get verification code on this " + contact.Text, "Yes", "No"))
            {
                // Disabled while both sends are in flight; the finally block turns it back on.
                this.btnCode.IsEnabled = false;
                try
                {
                    this.activity.IsRunning = true;
                    this.activity.IsVisible = true;

                    var postData = new List<KeyValuePair<string, string>>();
                    postData.Add(new KeyValuePair<string, string>("PhoneNo", contact.Text));
                    postData.Add(new KeyValuePair<string, string>("verification", Setings.RandomNumber.ToString()));
                    HttpContent content = new FormUrlEncodedContent(postData);
                    HttpResponseMessage httpResponse;
                    string respStr;
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/api/GetVerficationCode");
                    request.Content = content;
                    HttpClient client = new HttpClient();
                    httpResponse = await client.SendAsync(request);
                    respStr = await httpResponse.Content.ReadAsStringAsync();
                    // Both requests are sent before either status is checked, so a failed phone
                    // send still lets the email send go ahead.
                    HttpClient client1 = new HttpClient();
                    emailModel.Code = Setings.RandomNumber.ToString();
                    emailModel.email = email.Text;
                    HttpContent httpContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(emailModel));
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client1.PostAsync(Setings.ApiUrl + "/api/SendVerificationCode", httpContent);
                    // A non-success status from either call throws here and is handled by the
                    // catch with a generic alert.
                    httpResponse.EnsureSuccessStatusCode();
                    response.EnsureSuccessStatusCode();

                    // The phone endpoint signals an unknown number with this exact JSON text; any
                    // other body counts as success.
                    if (respStr == "{\"Message\":\"unsuccessful\",\"username\":null,\"password\":null}")
                    {
                        await DisplayAlert("Not Found", "Please provide full phone number", "Ok");
                    }
                    else
                        await DisplayAlert("Verification Code", "A verification code has been sent on your Email and Mobile No", "Ok");
                }
                catch (Exception ex)
                {
                    string temp = ex.ToString();
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                    this.btnCode.IsEnabled = true;
                    this.activity.IsRunning = false;
                    this.activity.IsVisible = false;
                }
                finally
                {
                    // Runs on every path, so the button and spinner are reset even after the catch
                    // has already done so.
                    this.btnCode.IsEnabled = true;
                    this.activity.IsRunning = false;
                    this.activity.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Once an access token is stored, showing this page again pushes Home on top of it.
        /// </summary>
        protected override void OnAppearing()
        {
            if (!string.IsNullOrEmpty(Setings.AccessToken))
            {
                this.Navigation.PushAsync(new AlteTix.Views.Home());
            }
            base.OnAppearing();
        }
        /// <summary>
        /// Returns true if a GET to the values endpoint gets any response within 5000 ms.
        /// HttpWebRequest throws WebException for a timeout or a non-success status, and both give
        /// false.
        /// </summary>
        public bool CheckInternetConnection()
        {
            string CheckUrl = " " + Setings.ApiUrl + "/api/values";
            try
            {
                HttpWebRequest iNetRequest = (HttpWebRequest)WebRequest.Create(CheckUrl);

                iNetRequest.Timeout = 5000;

                // Get response  
                iNetRequest.GetResponse().Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
        /// <summary>
        /// Requests a password-grant token and stores access_token in Setings; a reply without that
        /// field stores null. Only HttpRequestException is turned into an alert.
        /// </summary>
        public async System.Threading.Tasks.Task checkLogin(string username, string password)
        {
            try
            {
                var postData = new List<KeyValuePair<string, string>>();
                postData.Add(new KeyValuePair<string, string>("username", username));
                postData.Add(new KeyValuePair<string, string>("password", password));
                postData.Add(new KeyValuePair<string, string>("grant_type", "password"));
                HttpContent content = new FormUrlEncodedContent(postData);
                HttpResponseMessage httpResponse;
                string respStr;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/Token");
                request.Content = content;

                HttpClient client = new HttpClient();
                httpResponse = await client.SendAsync(request);
                respStr = await httpResponse.Content.ReadAsStringAsync();
                JObject jResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(respStr);
                Setings.AccessToken = jResponse.Value<string>("access_token");
            }
            catch (HttpRequestException e)
            {
                string temp = e.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        /// <summary>
        /// Focus on the title text field shows the hidden title picker and moves focus to it on the
        /// main thread; choosing an item hides it again.
        /// </summary>
        void Handle_Focused_2(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                title.IsVisible = true;
                title.Focus();
            });

        }
        /// <summary>
        /// Same pattern for marital status: focus shows the picker, and losing focus hides it.
        /// </summary>
        void Handle_Focused_3(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                maritalstatus.IsVisible = true;
                maritalstatus.Focus();
            });
        }
        void Handle_Unfocused_3(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            maritalstatus.IsVisible = false;
        }
        /// <summary>
        /// Focus on the city text reloads the cities, shows the list panel and disables the text
        /// field until a city is tapped in Handle_ItemTapped.
        /// </summary>
        void Handle_Focused_4(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnGetCities();
                citystack.IsVisible = true;
                citytext.IsEnabled = false;
            });

        }
        /// <summary>
        /// Same pattern for the gender picker.
        /// </summary>
        void Handle_Focused_1(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                gender.IsVisible = true;
                gender.Focus();
            });
        }
        void Handle_Unfocused_2(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            gender.IsVisible = false;
        }
        /// <summary>
        /// Same pattern for the date picker; a selection or loss of focus hides it and shows the
        /// DOB label.
        /// </summary>
        void Handle_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                dob.IsVisible = true;
                dob.Focus();
            });

        }
        void Handle_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // Shows the chosen date as dd-MM-yyyy; Handle_Tapped reads dob.Date itself, not this
            // text.
            dobtext.Text = dob.Date.ToString("dd-MM-yyyy");
            dob.IsVisible = false;
            doblabel.IsVisible = true;
        }
        void Handle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            dob.IsVisible = false;
            doblabel.IsVisible = true;
        }
        /// <summary>
        /// Tests the text against the letters-and-spaces pattern while the user types; the check
        /// that blocks submission is the one in Handle_Tapped.
        /// </summary>
        void firstname_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Regex RegexPatient = new Regex(@"^[a-zA-Z ]*$");
            if (RegexPatient.IsMatch(firstname.Text))
            {
                Console.WriteLine("firsname: {0} is valid.");
                if (firstname.Text.Length >= 3)
                {
                    var patientlength = firstname.Text.Length;
                }
            }
        }
        /// <summary>
        /// Copies the chosen marital status into its text field and hides the picker. The husband
        /// field is shown only for Married together with Female, and only once a gender has been
        /// chosen.
        /// </summary>
        void Handle_SelectedIndexChanged_2(object sender, System.EventArgs e)
        {
            maritalstatustext.Text = maritalstatus.SelectedItem.ToString();
            maritalstatus.IsVisible = false;
            maritalstatuslabel.IsVisible = true;
            // gendertext stays null until a gender is picked, so this test keeps the gender
            // picker's SelectedItem from being read before it has a value.
            if (gendertext.Text != null)
            {
                if (maritalstatus.SelectedItem.ToString() == "Married" && gender.SelectedItem.ToString() == "Female")
                {
                    this.husbandnameLayout.IsVisible = true;
                }
                else
                {
                    this.husbandnameLayout.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Copies the chosen title into the text field that Handle_Tapped checks, then hides the
        /// picker.
        /// </summary>
        void Handle_SelectedIndexChanged_1(object sender, System.EventArgs e)
        {
            titletext.Text = title.SelectedItem.ToString();
            title.IsVisible = false;
            titlelabel.IsVisible = true;
        }
        void Handle_Unfocused_1(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            title.IsVisible = false;
        }
        /// <summary>
        /// A tapped city is looked up by strName to get its city and province codes, which are
        /// stored in Setings for the insert. The city is shown as chosen only after this lookup
        /// succeeds.
        /// </summary>
        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var selectedCity = (tblCity)e.Item;
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        HttpClient client = new HttpClient();
                        // The city name is appended to the URL path as it is.
                        var jsonModel = await client.GetStringAsync(Setings.ApiUrl + "/api/GetCityCode/" + selectedCity.strName);
                        var details = Newtonsoft.Json.JsonConvert.DeserializeObject<tblCity>(jsonModel);
                        Setings.citycode = details.intCityCode;
                        Setings.provincecode = details.intProvinceCode;
                        citytext.Text = selectedCity.strName;
                        citystack.IsVisible = false;
                        citylabel.IsVisible = true;
                        citytext.IsEnabled = true;

                    }
                    catch (Exception ex)
                    {
                        string temp = ex.Message;
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                        // On a failed lookup the list selection is cleared and citytext keeps its
                        // earlier value.
                        city.SelectedItem = "";
                    }
                    finally
                    {
                        this.activity.IsRunning = false;
                    }
                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                    city.SelectedItem = "";
                }
            }
            catch (WebException ex)
            {
                string temp = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        /// <summary>
        /// Mirror of Handle_SelectedIndexChanged_2 for gender; the husband field depends on both
        /// choices, so whichever picker changes last decides whether it shows.
        /// </summary>
        void Handle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            gendertext.Text = gender.SelectedItem.ToString();
            gender.IsVisible = false;
            genderlabel.IsVisible = true;
            // maritalstatustext stays null until a marital status is picked, which keeps the other
            // picker's SelectedItem from being read too early.
            if (maritalstatustext.Text != null)
            {
                if (maritalstatus.SelectedItem.ToString() == "Married" && gender.SelectedItem.ToString() == "Female")
                {
                    this.husbandnameLayout.IsVisible = true;
                }
                else
                {
                    this.husbandnameLayout.IsVisible = false;
                }
            }

        }
        /// <summary>
        /// Same live letters-and-spaces test as firstname_TextChanged, for the last name.
        /// </summary>
        void lastname_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Regex RegexPatient = new Regex(@"^[a-zA-Z ]*$");
            if (RegexPatient.IsMatch(lastname.Text))
            {
                Console.WriteLine("firsname: {0} is valid.");
                if (lastname.Text.Length >= 3)
                {
                    var patientlength = lastname.Text.Length;
                }
            }
        }
        /// <summary>
        /// Same live test for the father name.
        /// </summary>
        void fathername_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Regex RegexPatient = new Regex(@"^[a-zA-Z ]*$");
            if (RegexPatient.IsMatch(fathername.Text))
            {
                Console.WriteLine("firsname: {0} is valid.");
                if (fathername.Text.Length >= 3)
                {
                    var patientlength = fathername.Text.Length;
                }
            }
        }
        /// <summary>
        /// Same live test for the husband name.
        /// </summary>
        void husbandname_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Regex RegexPatient = new Regex(@"^[a-zA-Z ]*$");
            if (RegexPatient.IsMatch(husbandname.Text))
            {
                Console.WriteLine("firsname: {0} is valid.");
                if (husbandname.Text.Length >= 3)
                {
                    var patientlength = husbandname.Text.Length;
                }
            }
        }
        /// <summary>
        /// Reads the length of the phone text; the 11-character minimum is applied in Handle_Tapped
        /// and Handle_Clicked.
        /// </summary>
        async void contact_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var userlength = contact.Text.Length;
        }
        /// <summary>
        /// From four characters on, compares the typed code with Setings.RandomNumber; the
        /// comparison that allows registration is the one in Handle_Tapped.
        /// </summary>
        async void verificationcode_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var codeLength = verificationcode.Text.Length;
            if (codeLength >= 4)
            {
                var codematched = verificationcode.Text == Setings.RandomNumber.ToString();
            }
        }
        /// <summary>
        /// Once the CNIC reaches 15 characters, sends the same duplicate-check request that
        /// Handle_Tapped sends on submit.
        /// </summary>
        async void cnic_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var cnicLength = cnic.Text.Length;
            if (cnicLength >= 15)
            {
                try
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var postData = new List<KeyValuePair<string, string>>();
                        postData.Add(new KeyValuePair<string, string>("strNIC", cnic.Text));
                        HttpContent content = new FormUrlEncodedContent(postData);
                        HttpResponseMessage httpResponse;
                        string respStr;
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Setings.ApiUrl + "/api/MobileValidation");
                        request.Content = content;

                        HttpClient client = new HttpClient();
                        httpResponse = await client.SendAsync(request);
                        respStr = await httpResponse.Content.ReadAsStringAsync();
                        JObject jResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(respStr);
                        // The reply message is read into a local here; Handle_Tapped is where a
                        // duplicate CNIC stops registration.
                        var Message = jResponse.Value<string>("Message");
                    }
                    else
                    {
                        await DisplayAlert("Message", "Please check your internet connection", "Ok");
                        this.activity.IsVisible = false;
                        this.activity.IsRunning = false;
                    }
                }
                catch (Exception ex)
                {
                    string temp = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
            }
        }
    }
}
