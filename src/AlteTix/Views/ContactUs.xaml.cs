/*
 * A contact form page that collects a name, email, phone, subject, message and an optional photo,
 * then posts them as JSON to the configured API's /api/SendEmail endpoint. When a stored access
 * token exists, the constructor prefills the name, email and phone from saved settings; otherwise
 * it hides stckvisible. pickFile keeps the chosen photo's bytes in imageByteArray, and
 * Handle_Clicked sends them with the text fields. Menu taps and the two tap handlers navigate by
 * pushing new pages.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using AlteTix.Model;
using Plugin.Connectivity;
using Plugin.Media;
using Syncfusion.ListView.XForms;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUs : ContentPage
    {
        /// <summary>
        /// Holds the bytes of the last picked photo; it is null until pickFile succeeds, and a
        /// later pick replaces it.
        /// </summary>
        private byte[] imageByteArray;

        /// <summary>
        /// Pushes the page matching the tapped item's name; any other name does nothing.
        /// </summary>
        private async void Handle_ItemTapped_3(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            menu p = (menu)e.ItemData;
            if (p.name == "Home")
            {
                await Navigation.PushAsync(new Home());
            }
            else if (p.name == "Appointments")
            {
                await Navigation.PushAsync(new DoctoreAppointment());
            }
            else if (p.name == "Reports")
            {
                await Navigation.PushAsync(new Report());
            }
            else if (p.name == "Doctors")
            {
                await Navigation.PushAsync(new Doctors());
            }
            else if (p.name == "Profile")
            {
                await Navigation.PushAsync(new Profile());
            }
        }

        private string EmailPattern = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";

        /// <summary>
        /// Allows only ASCII letters and spaces, and an empty string also matches, so
        /// Handle_Clicked checks emptiness and length separately; "Ann Lee" passes and "Anne2"
        /// fails.
        /// </summary>
        private Regex r = new Regex("^[a-zA-Z ]*$");

        /// <summary>
        /// One instance is reused across submissions, and every field is overwritten before each
        /// send.
        /// </summary>
        private EmailModel emailModel = new EmailModel();

        public ContactUs()
        {
            InitializeComponent();
            BindingContext = new MenuViewModel();
            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#01afe1");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.White;
            // An empty token returns early after the bar colors are set, so no prefill happens.
            if (Helpers.Setings.AccessToken == "")
            {
                stckvisible.IsVisible = false;
                return;
            }
            // The prefilled values stay editable, and validation applies to whatever is in the
            // fields at submit.
            firstname.Text = Helpers.Setings.DisplayName;
            email.Text = Helpers.Setings.email;
            contact.Text = Helpers.Setings.Mobile;
        }

        private async void Handle_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Home());
        }

        private async void Handle_Tapped_1(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Profile());
        }

        private async void pickFile(object sender, EventArgs e)
        {
            try
            {
                Plugin.Media.Abstractions.MediaFile mediaFile = null;
                // If picking is unsupported or returns nothing, mediaFile stays null and the
                // stored bytes and label are left unchanged.
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    mediaFile = await CrossMedia.Current.PickPhotoAsync();
                }
                if (mediaFile != null)
                {
                    // Reads the whole file into memory; the label shows only "File Selected", not
                    // the file name.
                    imageByteArray = System.IO.File.ReadAllBytes(mediaFile.Path);
                    path.Text = "File Selected";
                    path.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // After the alert, a fresh ContactUs is pushed on top of the current page, so the
                // form starts empty.
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                await Navigation.PushAsync(new ContactUs());
            }
        }

        private void firstname_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex regex = new Regex("^[a-zA-Z ]*$");
            if (regex.IsMatch(firstname.Text))
            {
                Console.WriteLine("firsname: {0} is valid.");
            }
        }

        /// <summary>
        /// Checks connectivity first, then validates the fields in order and stops at the first
        /// failure with an alert.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // "Al" fails on length, and "Al3x" fails the letters-and-spaces pattern.
                if (string.IsNullOrEmpty(firstname.Text) || firstname.Text.Length < 3 || !r.IsMatch(firstname.Text))
                {
                    await DisplayAlert("First Name", "Please enter proper First Name with minimum 3 characters", "Ok");
                    return;
                }
                if (email.Text == null || !Regex.IsMatch(email.Text, EmailPattern, RegexOptions.IgnoreCase))
                {
                    await DisplayAlert("Email", "Please write proper Email", "Ok");
                    return;
                }
                // Only length is checked: "311-1234567" has 11 characters and passes, while
                // "3111234567" has 10 and fails.
                if (contact.Text == null || contact.Text.Length < 11)
                {
                    await DisplayAlert("Phone No", "Please write phone no in correct format like this - 311-1234567", "Ok");
                    return;
                }
                // Subject and message reject only null, so empty text passes.
                if (subject.Text == null)
                {
                    await DisplayAlert("Subject", "Please write proper Subject", "Ok");
                    return;
                }
                if (addresslshipping.Text == null)
                {
                    await DisplayAlert("Message", "Please write proper Message", "Ok");
                    return;
                }
                try
                {
                    // Disables submit and shows the spinner while sending; the finally block
                    // restores both.
                    submit.IsEnabled = false;
                    activity.IsVisible = true;
                    activity.IsRunning = true;
                    message.Text = "Sending message, please wait ...";
                    message.TextColor = Color.Red;
                    emailModel.email = email.Text;
                    emailModel.message = addresslshipping.Text;
                    emailModel.name = firstname.Text;
                    // Stays null when no photo was picked and is serialized as is.
                    emailModel.path = imageByteArray;
                    emailModel.phoneno = contact.Text;
                    emailModel.subject = subject.Text;
                    HttpClient httpClient = new HttpClient();
                    // Replaces StringContent's default text/plain content type with
                    // application/json.
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(emailModel));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    (await httpClient.PostAsync(Helpers.Setings.ApiUrl + "/api/SendEmail", content)).EnsureSuccessStatusCode();
                    // Reached only on a success status, because EnsureSuccessStatusCode throws
                    // otherwise and control moves to the catch.
                    await DisplayAlert("Sent", "Email sent successfully. We will contact you soon.", "Ok");
                    await Navigation.PushAsync(new Home());
                }
                catch (Exception)
                {
                    await DisplayAlert("Alert", "Something went wrong. Please try again", "Ok");
                    // The form keeps its input so the user can retry; the status text stays red.
                    message.Text = "Send message failed";
                }
                finally
                {
                    submit.IsEnabled = true;
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                }
                return;
            }
            // Reached only when no connection is reported, so no validation runs.
            await DisplayAlert("Message", "Please check your internet connection", "Ok");
        }

        /// <summary>
        /// Only logs the result and does not block submitting; null is treated as "", which fails
        /// the pattern.
        /// </summary>
        private void email_Unfocused(object sender, FocusEventArgs e)
        {
            if (Regex.IsMatch(email.Text ?? "", EmailPattern, RegexOptions.IgnoreCase))
            {
                Console.WriteLine("Email: {0} is valid.", email.Text);
            }
            else
            {
                Console.WriteLine("Email: {0} is not valid.", email.Text);
            }
        }

        private void contact_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
