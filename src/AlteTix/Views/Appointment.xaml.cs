/*
 * Shows one consultant's details with a calendar, fetches that consultant's appointment slots for
 * a chosen day from the web API, and lets the user book a free slot or cancel their own. The
 * constructor writes the consultant code into the static Setings store, fills the header and loads
 * today's slots. A calendar tap reloads for the selected date, and a successful cancellation
 * reloads through GetAppointmentToday. Both load paths turn each API row into a display row whose
 * action text, colours and flags depend on whether the slot is free, held by the current user
 * (Setings.userid) or held by someone else. Tapping a row or its button either sends a
 * cancellation PUT, or stores the slot code in Setings.AppointmentCode and opens
 * ConfirmAppointment.
 */
using AlteTix.Helpers;
using AlteTix.Model;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Appointment : ContentPage

    {

        /// <summary>
        /// Opens the timetable popup for the consultant. The code is read back from the static
        /// Setings.consultantcode rather than from a field, so it is whatever value was last
        /// written there; the constructor writes it.
        /// </summary>
        private async void Handle_Clicked_1(object sender, EventArgs e)
        {

            // Convert.ToInt64 returns 0 for a null string and throws FormatException for
            // non-numeric text.
            var consultantCode = Convert.ToInt64(Setings.consultantcode);

            await Navigation.PushPopupAsync(new ConsultantTimetable(consultantCode));

        }
        /// <summary>
        /// Backs MyListView. Each load first overwrites it with the raw API list. It is then
        /// cleared and refilled with display rows built from a separate copy of that list.
        /// </summary>
        List<procPatientAppointmentAPI_Result> consultantSlots = new List<procPatientAppointmentAPI_Result>();
        /// <summary>
        /// Static, so every Appointment page shares this one list. The calendar handler points
        /// MyListView at it while a reload is in flight.
        /// </summary>
        public static List<Ticket> ticketsPrices = new List<Ticket>();
        /// <summary>
        /// Builds the page for one consultant. InitializeComponent must run before any named
        /// control is touched. Setings.consultantcode must be written before the load call below
        /// and the handlers read it.
        /// </summary>
        public Appointment(long consultantcode, string consultantname, string consultantqualification, string speciality,byte[] vbrpicture)
        {
            InitializeComponent();
            Setings.consultantcode = consultantcode.ToString();
            consultantnamee.Text = consultantname;
            consultantqualifications.Text = consultantqualification;
            consultantspeciality.Text = speciality;
            // A null picture leaves consultantpicture untouched. Otherwise the bytes are wrapped
            // in a MemoryStream that the image source factory returns.
            if (vbrpicture!=null)
            {
                Stream stream = new MemoryStream(vbrpicture);
                consultantpicture.Source = ImageSource.FromStream(() => stream);
            }
           
            BindingContext = new MenuViewModel();
            (Xamarin.Forms.Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#01afe1");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.White;
            // Sets the calendar's minimum date and month-view look before today is selected on it
            // below.
            SampleSettings();
            // Formatting as yyyy-MM-dd and parsing back drops the time of day. For example, 14:35
            // becomes midnight of the same day before it is set as the selected date.
            var date = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            appointmentDate.SelectedDate = date;
            // GetAppointmentToday is async void and not awaited here. The constructor therefore
            // returns, and the page can show, before the slots arrive; the activity indicator
            // covers the wait.
            GetAppointmentToday(DateTime.Today.ToString("yyyy-MM-dd"), Setings.consultantcode, Setings.userid);
            selecteddate.Text = DateTime.Today.ToString("dd-MMMM-yyyy");
        
        }

        /// <summary>
        /// Loads the slots for one date (as yyyy-MM-dd), consultant and user, and rebuilds
        /// MyListView from them. When offline it only shows an alert and leaves the list as it was.
        /// Failures in the request, parsing or row building are caught below and shown as a generic
        /// alert. The finally block hides the spinner after every connected attempt.
        /// </summary>
        protected async void GetAppointmentToday(string datetime, string consultantcode, string userid)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        using HttpClient client = new HttpClient();
                         // Calls {ApiUrl}/api/GetAppointmentSlots/{date}/{consultant}/{user}. The
                         // body must be a JSON array of slot rows; anything else makes
                         // DeserializeObject throw into the catch below.
                         consultantSlots = JsonConvert.DeserializeObject<List<procPatientAppointmentAPI_Result>>(await client.GetStringAsync(string.Concat(Setings.ApiUrl + "/api/GetAppointmentSlots/", datetime, "/", consultantcode, "/", userid)));
                        // The separate copy is what lets the rebuild work. consultantSlots is
                        // cleared before each loop, and the loop iterates this collection instead,
                        // so the fetched rows stay available.
                        ObservableCollection<procPatientAppointmentAPI_Result> slots = new ObservableCollection<procPatientAppointmentAPI_Result>(consultantSlots);
                        // When there are no rows, the loop in this branch adds nothing. After the
                        // alert, the list is bound to an empty collection and its height request
                        // becomes 0.
                        if (slots.Count == 0)
                        {
                            // The yyyy-MM-dd argument is reparsed only to show it as dd-MM-yyyy in
                            // the message.
                            await DisplayAlert("No Slots", "There is no slot available on " + Convert.ToDateTime(datetime).ToString("dd-MM-yyyy"), "Ok");
                            consultantSlots.Clear();
                            foreach (var slot in slots)
                            {
                                var slotRow = new procPatientAppointmentAPI_Result();
                                slotRow.intPatientAppointmentCode = slot.intPatientAppointmentCode;
                                slotRow.intPatientCode = slot.intPatientCode;
                                slotRow.strName = slot.strName;
                                // Removes the last three characters of the start time, e.g.
                                // "09:30:00" becomes "09:30". A value shorter than three
                                // characters, or null, throws into the catch.
                                slotRow.tmAppointmentFrom = slot.tmAppointmentFrom.Substring(0, slot.tmAppointmentFrom.Length - 3);
                                // A row booked by the current user gets the "Cancel" action in
                                // red. Every other row gets "Book" in green, including rows taken
                                // by others, which are greyed out below. A non-numeric
                                // Setings.userid makes Convert.ToInt64 throw into the catch.
                                if (slot.intPatientCode == Convert.ToInt64(Setings.userid))
                                {
                                    slotRow.visible = "Cancel";
                                    slotRow.bckgroundcolor = "#ff5252";
                                }
                                else
                                {
                                    slotRow.visible = "Book";
                                    slotRow.bckgroundcolor = "#31903d";
                                }

                                // A non-null strName marks the slot as taken. If someone else
                                // holds it, the row is flagged disabled and not visible, coloured
                                // grey, and its time text is replaced with "Not Available". The
                                // user's own booking and free slots (null strName) stay enabled on
                                // white.
                                if (slot.strName != null)
                                {
                                    if (slot.intPatientCode != Convert.ToInt64(Setings.userid))
                                    {
                                        slotRow.enabled = "false";
                                        slotRow.isvisible = "false";
                                        slotRow.color = "#D3D3D3";
                                        slotRow.tmAppointmentFrom = "Not Available";
                                    }
                                    else
                                    {
                                        slotRow.enabled = "true";
                                        slotRow.isvisible = "true";
                                        slotRow.color = "White";
                                    }
                                }
                                else
                                {
                                    slotRow.enabled = "true";
                                    slotRow.isvisible = "true";
                                    slotRow.color = "White";
                                }


                                consultantSlots.Add(slotRow);

                            }
                            // Binds the list to the rebuilt display rows.
                            MyListView.ItemsSource = consultantSlots;
                            // Allows 100 units of height per row; for example, 6 slots give a
                            // height request of 600.
                            MyListView.HeightRequest = (slots.Count * 100 / 1);
                        }
                        else
                        {
                            // Same rebuild as the branch above, now with rows to convert.
                            consultantSlots.Clear();
                            foreach (var slot in slots)
                            {
                                var slotRow = new procPatientAppointmentAPI_Result();
                                slotRow.intPatientAppointmentCode = slot.intPatientAppointmentCode;
                                slotRow.intPatientCode = slot.intPatientCode;
                                slotRow.strName = slot.strName;
                                // Same three-character trim of the start time as above.
                                slotRow.tmAppointmentFrom = slot.tmAppointmentFrom.Substring(0, slot.tmAppointmentFrom.Length - 3);
                                if (slot.intPatientCode == Convert.ToInt64(Setings.userid))
                                {
                                    slotRow.visible = "Cancel";
                                    slotRow.bckgroundcolor = "#ff5252";
                                }
                                else
                                {
                                    slotRow.visible = "Book";
                                    slotRow.bckgroundcolor = "#31903d";
                                }

                                if (slot.strName != null)
                                {
                                    if (slot.intPatientCode != Convert.ToInt64(Setings.userid))
                                    {
                                        slotRow.enabled = "false";
                                        slotRow.isvisible = "false";
                                        slotRow.color = "#D3D3D3";
                                        slotRow.tmAppointmentFrom = "Not Available";
                                    }
                                    else
                                    {
                                        slotRow.enabled = "true";
                                        slotRow.isvisible = "true";
                                        slotRow.color = "White";
                                    }
                                }
                                else
                                {
                                    slotRow.enabled = "true";
                                    slotRow.isvisible = "true";
                                    slotRow.color = "White";
                                }
                                consultantSlots.Add(slotRow);

                            }
                            MyListView.ItemsSource = consultantSlots;
                            // Same 100-per-row sizing as the branch above.
                            MyListView.HeightRequest = (slots.Count * 100 / 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        var a = ex.Message;
                        // The user sees only the generic text; pressing either button gives the
                        // same result.
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok", "Cancel");
                    }
                    finally
                    {
                        // Runs whether the load succeeded or threw, so a connected attempt never
                        // leaves the spinner on.
                        activity.IsRunning = false;
                        activity.IsVisible = false;
                    }
                }
                else
                {
                    // Offline: nothing is requested and MyListView keeps its current rows.
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }
            catch (System.Net.WebException ex)
            {
                var a = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }

        /// <summary>
        /// Handles a tap on a slot row. A row marked "Cancel" (the user's own booking) goes through
        /// confirm-and-cancel. Any other value of visible, whatever the row's enabled flags, leads
        /// to the booking confirmation page.
        /// </summary>
        private async void Handle_ItemTapped_2(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var itemm = e.Item as procPatientAppointmentAPI_Result;

            if (itemm.visible=="Cancel")
            {
                try
                {
                    // Answering "No" ends the handler with no request and no reload.
                    var answer = await DisplayAlert("Cancel Appointment", "Are you sure! Cancel this appointment?", "Yes", "No");
                    if (answer == true)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            try
                            {
                                activity.IsRunning = true;
                                activity.IsVisible = true;
                                // The cancellation is sent as an update of the same appointment
                                // code, with patient fields nulled, dtmCreated set to now and
                                // company code 1. Only intPatientAppointmentCode ties it to the
                                // tapped row.
                                var cancelledAppointment = new tblPatientAppointment()
                                {
                                    intPatientCode = null,
                                    strName = null,
                                    strMobileNo = null,
                                    strDetail = null,
                                    bolIsConfirmed = null,
                                    dtmAppointed = null,
                                    dtmCreated = DateTime.Now,
                                    intCompanyCode = 1,
                                    intAppointedByCode = null,
                                    intPatientAppointmentCode = itemm.intPatientAppointmentCode,
                                };
                                using HttpClient client = new HttpClient();
                                var content = new StringContent(JsonConvert.SerializeObject(cancelledAppointment));
                                // Marks the body as JSON; StringContent would otherwise label it
                                // text/plain.
                                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                                using var response = await client.PutAsync(Setings.ApiUrl + "/api/UpdatePatientAppointment", content);
                                // Only a success status code counts. Any other status shows the
                                // generic alert and leaves the list as it was.
                                if (response.IsSuccessStatusCode == true)
                                {
                                    await DisplayAlert("Cancelled", "Your appointment has been cancelled", "Ok");
                                    // Reloads the date currently selected on the calendar, not
                                    // necessarily today despite the method name. The call is not
                                    // awaited, so this handler finishes while the reload runs.
                                    GetAppointmentToday(appointmentDate.SelectedDate.ToString("yyyy-MM-dd"), Setings.consultantcode, Setings.userid);
                                }
                                else
                                {
                                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                                }

                            }
                            catch (Exception ex)
                            {
                                var a = ex.Message;
                                await DisplayAlert("Alert", "Something went wrong. Please try later", "Ok");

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
                }
                catch (System.Net.WebException ex)
                {
                    var a = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }

            }
            else
            {
                // Stores the slot code in the shared Setings store before navigating. The page
                // itself receives only display text: consultant name, the trimmed start time and
                // the date as dd-MM-yyyy.
                Setings.AppointmentCode = itemm.intPatientAppointmentCode.ToString();
                await Navigation.PushAsync(new ConfirmAppointment(consultantnamee.Text, itemm.tmAppointmentFrom, appointmentDate.SelectedDate.ToString("dd-MM-yyyy")));
            }
        }

        /// <summary>
        /// Navigates from the side menu. The tapped item's name selects a page to push, and each
        /// tap pushes a new instance onto the stack. A name matching none of the five leaves the
        /// page where it is.
        /// </summary>
        private async void Handle_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var itemm = e.ItemData as menu;

            if (itemm.name == "Home")
            {
                await Navigation.PushAsync(new Home());
            }
            else if (itemm.name == "Reports")
            {
                await Navigation.PushAsync(new Report());
            }
            else if (itemm.name == "Doctors")
            {
                await Navigation.PushAsync(new Doctors());
            }
            else if (itemm.name == "Contact Us")
            {
                await Navigation.PushAsync(new ContactUs());
            }
            else if (itemm.name == "Profile")
            {
                await Navigation.PushAsync(new Profile());
            }
        }

        private void Handle_ItemTapped_1(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var itemm = e.Item as tblPatientAppointment;
            
        }
        /// <summary>
        /// Reloads slots for the date selected on the calendar. It uses the same request and row
        /// rules as GetAppointmentToday. It also updates the date label and, when slots exist,
        /// scrolls the page to the list.
        /// </summary>
        private async void Handle_OnCalendarTapped(object sender, CalendarTappedEventArgs e)

        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        // Detaches MyListView from consultantSlots before that field is replaced
                        // and rebuilt below.
                        MyListView.ItemsSource = ticketsPrices;
                        activity.IsRunning = true;
                        activity.IsVisible = true;
                        using HttpClient client = new HttpClient();
                        // Builds the URL from the calendar's selected date, the stored consultant
                        // code and the stored user id.
                        var stringTask = await client.GetStringAsync(string.Concat(Setings.ApiUrl + "/api/GetAppointmentSlots/", appointmentDate.SelectedDate.ToString("yyyy-MM-dd"),"/", Setings.consultantcode, "/", Setings.userid));
                        consultantSlots = JsonConvert.DeserializeObject<List<procPatientAppointmentAPI_Result>>(stringTask);
                        ObservableCollection<procPatientAppointmentAPI_Result> slots = new ObservableCollection<procPatientAppointmentAPI_Result>(consultantSlots);
                        // With no rows, the alert is shown and the list is emptied with height 0,
                        // but the date label is still updated.
                        if (slots.Count == 0)
                        {

                            await DisplayAlert("No Slots", "There is no slot available on " + appointmentDate.SelectedDate.ToString("dd-MM-yyyy"), "Ok");
                            consultantSlots.Clear();
                            foreach (var slot in slots)
                            {
                                var slotRow = new procPatientAppointmentAPI_Result();
                                slotRow.intPatientAppointmentCode = slot.intPatientAppointmentCode;
                                slotRow.intPatientCode = slot.intPatientCode;
                                slotRow.strName = slot.strName;
                                slotRow.tmAppointmentFrom = slot.tmAppointmentFrom.Substring(0, slot.tmAppointmentFrom.Length - 3);
                                if (slot.intPatientCode == Convert.ToInt64(Setings.userid))
                                {
                                    slotRow.visible = "Cancel";
                                    slotRow.bckgroundcolor = "#ff5252";
                                }
                                else
                                {
                                    slotRow.visible = "Book";
                                    slotRow.bckgroundcolor = "#31903d";
                                }

                                if (slot.strName != null)
                                {
                                    if (slot.intPatientCode != Convert.ToInt64(Setings.userid))
                                    {
                                        slotRow.enabled = "false";
                                        slotRow.isvisible = "false";
                                        slotRow.color = "#D3D3D3";
                                        slotRow.tmAppointmentFrom = "Not Available";
                                    }
                                    else
                                    {
                                        slotRow.enabled = "true";
                                        slotRow.isvisible = "true";
                                        slotRow.color = "White";
                                    }
                                }
                                else
                                {
                                    slotRow.enabled = "true";
                                    slotRow.isvisible = "true";
                                    slotRow.color = "White";
                                }


                                consultantSlots.Add(slotRow);

                            }
                            MyListView.ItemsSource = consultantSlots;
                            MyListView.HeightRequest = (slots.Count * 100 / 1);
                            // The label spells out the month, while the alerts and the
                            // confirmation page use numeric months.
                            selecteddate.Text = appointmentDate.SelectedDate.ToString("dd-MMMM-yyyy");
                            activity.IsRunning = false;
                            activity.IsVisible = false;
                        }
                        else
                        {
                            // As in GetAppointmentToday, the loop reads the separate slots copy
                            // because consultantSlots has just been cleared.
                            consultantSlots.Clear();
                            foreach (var slot in slots)
                            {
                                var slotRow = new procPatientAppointmentAPI_Result();
                                slotRow.intPatientAppointmentCode = slot.intPatientAppointmentCode;
                                slotRow.intPatientCode = slot.intPatientCode;
                                slotRow.strName = slot.strName;
                                slotRow.tmAppointmentFrom = slot.tmAppointmentFrom.Substring(0, slot.tmAppointmentFrom.Length - 3);
                                if (slot.intPatientCode == Convert.ToInt64(Setings.userid))
                                {
                                    slotRow.visible = "Cancel";
                                    slotRow.bckgroundcolor = "#ff5252";
                                }
                                else
                                {
                                    slotRow.visible = "Book";
                                    slotRow.bckgroundcolor = "#31903d";
                                }

                                if (slot.strName != null)
                                {
                                    if (slot.intPatientCode != Convert.ToInt64(Setings.userid))
                                    {
                                        slotRow.enabled = "false";
                                        slotRow.isvisible = "false";
                                        slotRow.color = "#D3D3D3";
                                        slotRow.tmAppointmentFrom = "Not Available";
                                    }
                                    else
                                    {
                                        slotRow.enabled = "true";
                                        slotRow.isvisible = "true";
                                        slotRow.color = "White";
                                    }
                                }
                                else
                                {
                                    slotRow.enabled = "true";
                                    slotRow.isvisible = "true";
                                    slotRow.color = "White";
                                }
                                consultantSlots.Add(slotRow);

                            }
                            MyListView.ItemsSource = consultantSlots;
                            MyListView.HeightRequest = (slots.Count * 100 / 1);
                            
                            
                            selecteddate.Text = appointmentDate.SelectedDate.ToString("dd-MMMM-yyyy");
                            // Runs only when slots exist, bringing the top of the list into view
                            // with animation.
                            await _pageScrollView.ScrollToAsync(MyListView, ScrollToPosition.Start, true);
                            activity.IsRunning = false;
                            activity.IsVisible = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        var a = ex.Message;
                        // Any failure in the request, parsing or row building ends here with the
                        // generic alert, and the list stays bound to ticketsPrices.
                        await DisplayAlert("Message", "Something went wrong. Please try later", "Ok", "Cancel");
                    }
                    finally
                    {
                        // Hides the spinner again in every connected case, including failures that
                        // skip the hides inside the branches.
                        activity.IsRunning = false;
                        activity.IsVisible = false;
                    }
                }
                else
                {
                    await DisplayAlert("Message", "Please check your internet connection", "Ok");
                }
            }
            catch (System.Net.WebException ex)
            {
                var a = ex.Message;
                await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
            }
        }
        /// <summary>
        /// Configures the calendar's month view colours and row height. MinDate is set to the
        /// current moment, so earlier days cannot be selected.
        /// </summary>
        private void SampleSettings()
        {
            MonthViewSettings monthViewSettings = new MonthViewSettings();
            monthViewSettings.DayHeight = 50;
            monthViewSettings.HeaderBackgroundColor = Color.White;
            monthViewSettings.InlineBackgroundColor = Color.Red;
            monthViewSettings.DateSelectionColor = Color.Blue;
            monthViewSettings.TodayTextColor = Color.SkyBlue;
            monthViewSettings.InlineTextColor = Color.White;
            monthViewSettings.SelectedDayTextColor = Color.White;
            appointmentDate.MonthViewSettings = monthViewSettings;
            appointmentDate.MinDate = DateTime.Now;


            // Because && binds tighter than ||, this reads as Android, or UWP on a TV. This check
            // and the iOS check both set a 20 header height; other platforms keep the control's
            // default.
            if (Device.RuntimePlatform == Device.Android || (Device.RuntimePlatform == Device.UWP) && Device.Idiom == TargetIdiom.TV)
            {
                appointmentDate.HeaderHeight = 20f;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                appointmentDate.HeaderHeight = 20f;
            }


        }
        /// <summary>
        /// Does the same as a row tap, but is triggered by the row's button. The slot must arrive
        /// as the button's CommandParameter; otherwise the cast gives null and reading
        /// itemm.visible throws.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            

            // Get the button clicked
            var button = (Button)sender;

            var itemm = button.CommandParameter as procPatientAppointmentAPI_Result;

            if (itemm.visible == "Cancel")
            {
                try
                {
                    var answer = await DisplayAlert("Cancel Appointment", "Are you sure! Cancel this appointment?", "Yes", "No");
                    if (answer == true)
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            try
                            {
                                activity.IsRunning = true;
                                activity.IsVisible = true;
                                // Same cancellation payload as in the row-tap handler: nulled
                                // patient fields, current time, company code 1 and the row's
                                // appointment code.
                                var cancelledAppointment = new tblPatientAppointment()
                                {
                                    intPatientCode = null,
                                    strName = null,
                                    strMobileNo = null,
                                    strDetail = null,
                                    bolIsConfirmed = null,
                                    dtmAppointed = null,
                                    dtmCreated = DateTime.Now,
                                    intCompanyCode = 1,
                                    intAppointedByCode = null,
                                    intPatientAppointmentCode = itemm.intPatientAppointmentCode,
                                };
                                using HttpClient client = new HttpClient();
                                var content = new StringContent(JsonConvert.SerializeObject(cancelledAppointment));
                                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                                using var response = await client.PutAsync(Setings.ApiUrl + "/api/UpdatePatientAppointment", content);
                                // As in the tap handler, only a success status shows the
                                // confirmation and triggers a reload.
                                if (response.IsSuccessStatusCode == true)
                                {
                                    await DisplayAlert("Cancelled", "Your appointment has been cancelled", "Ok");
                                    // Reloads the selected calendar date without awaiting, so the
                                    // list refreshes after this handler returns.
                                    GetAppointmentToday(appointmentDate.SelectedDate.ToString("yyyy-MM-dd"), Setings.consultantcode, Setings.userid);
                                }
                                else
                                {
                                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                                }

                            }
                            catch (Exception ex)
                            {
                                var a = ex.Message;
                                await DisplayAlert("Alert", "Something went wrong. Please try later", "Ok");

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
                }
                catch (System.Net.WebException ex)
                {
                    var a = ex.Message;
                    await DisplayAlert("Message", "Something went wrong. Please try later", "Ok");
                }
            }
            else
            {
                // Stores the slot code for later use, then opens the confirmation page with
                // display text only.
                Setings.AppointmentCode = itemm.intPatientAppointmentCode.ToString();
                await Navigation.PushAsync(new ConfirmAppointment(consultantnamee.Text, itemm.tmAppointmentFrom, appointmentDate.SelectedDate.ToString("dd-MM-yyyy")));
            }

          
        }
    }
}
