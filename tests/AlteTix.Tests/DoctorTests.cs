/*
 * Tests the doctor list, its search, the timetable popup, the Appointment page with its calendar
 * and the patient's own appointments. Doctors are picked by consultant codes 101 to 104 from the
 * server's store. RowText turns a cell's visible texts into one string, so slot states like "09:00
 * Book" compare directly. Slots live in the server's store, so a test can preset them before the
 * app loads them and can read them back after a booking or cancel.
 */
using AlteTix.Model;
using AlteTix.Views;
using Plugin.Messaging;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    // Doctors, timetable, booking and cancelling appointments, my appointments.
    public class DoctorTests : AppTest
    {
        ListView List => Named<ListView>("MyListView");
        List<T> Rows<T>() => List.Items.Cast<T>().ToList();
        procConsultantListForMobileAPI_Result Doctor(long code) => Rows<procConsultantListForMobileAPI_Result>().Single(d => d.intConsultantCode == code);
        string[] Names => Rows<procConsultantListForMobileAPI_Result>().Select(d => d.strFullName).ToArray();
        /// <summary>
        /// Joins the texts of the cell's descendants in tree order, dropping views whose own
        /// IsVisible is false and elements without text; a free slot reads "09:00 Book".
        /// </summary>
        string RowText(object item) => string.Join(" ", List.CellOf(item).Descendants().Where(e => e is not View v || v.IsVisible).Select(ElementExtensions.TextOf).Where(t => t != null));

        void TapRow(object item) { Assert.True(List.Tap(item)); Forms.RunUntilIdle(); }
        void TapDate(DateTime day) { Named<SfCalendar>("appointmentDate").Tap(day); Forms.RunUntilIdle(); }
        /// <summary>
        /// Looks 1 to 7 days ahead, so today is never returned; on a Monday, Next(Monday) is 7 days
        /// later.
        /// </summary>
        static DateTime Next(DayOfWeek weekday) => Enumerable.Range(1, 7).Select(n => DateTime.Today.AddDays(n)).First(d => d.DayOfWeek == weekday);
        /// <summary>
        /// From the Appointments tile, taps the doctor and requires the Appointment page.
        /// </summary>
        void OpenAppointment(long doctor) { Tap("Appointments"); TapRow(Doctor(doctor)); Assert.IsType<Appointment>(Screen); }

        [Fact]
        public void Guest_sees_doctors_sorted_searches_calls_and_a_tap_asks_for_login()
        {
            Tap("Doctors");

            Assert.IsType<Doctors>(Screen);
            // The guest list is the store's doctors in ordinal name order.
            Assert.Equal(Server.Store.Consultants.Select(c => c.strFullName).OrderBy(n => n, StringComparer.Ordinal), Names);
            Assert.False(Named<View>("stckvisible").IsVisible);
            // "cARDIO" matches the speciality regardless of case.
            Type("medicine", "cARDIO");
            Assert.Equal(new[] { "Dr. Farhan Malik" }, Names);
            // With one match the list asks for a height of 100.
            Assert.Equal(100, List.HeightRequest);
            Tap("Call");
            // Call dials the doctor's number, which the phone dialer records.
            Assert.Equal(new[] { "(000)5550100" }, CrossMessaging.Current.PhoneDialer.Dialled);
            TapRow(Doctor(103));
            // A guest tapping a doctor is sent to MainLogin.
            Assert.IsType<MainLogin>(Screen);
        }

        [Theory]
        [InlineData("Doctors", "amina", "Dr. Amina Siddiqui")]
        [InlineData("Appointments", "GYNAE", "Dr. Hina Javed")]
        [InlineData("Appointments", "dr. f", "Dr. Farhan Malik")]
        [InlineData("Appointments", "zzz", "")]
        public void Search_matches_name_or_speciality_ignoring_case(string tile, string text, string found)
        {
            LogIn();
            Tap(tile);
            Type("medicine", text);
            // found is comma-separated; "" splits to nothing because of RemoveEmptyEntries.
            Assert.Equal(found.Split(',', StringSplitOptions.RemoveEmptyEntries), Names);
        }

        [Theory]
        [InlineData("Doctors")]
        [InlineData("Appointments")]
        public void A_first_come_first_serve_doctor_gets_an_alert_the_others_open_Appointment(string tile)
        {
            LogIn();
            Tap(tile);
            var page = Screen;

            // Doctor 102 is first come first serve: only an alert, and the same page stays.
            TapRow(Doctor(102));
            Assert.Same(page, Screen);
            Assert.Contains("first come first serve", LastAlert.Message, StringComparison.OrdinalIgnoreCase);
            TapRow(Doctor(101));
            Assert.IsType<Appointment>(Screen);
            Assert.Equal("Dr. Amina Siddiqui", Named<Label>("consultantnamee").Text);
            Assert.Equal("General Physician", Named<Label>("consultantspeciality").Text);
        }

        [Theory]
        [InlineData(103, "Tuesday Thursday Saturday", 3)]
        [InlineData(104, "", 0)]
        public void TimeTable_popup_groups_the_timetable_by_day_or_says_there_is_none(long doctor, string days, int rows)
        {
            LogIn();
            Tap("Appointments");
            Click(List.CellOf(Doctor(doctor)).FindByText<Button>("TimeTable"));

            Assert.IsType<ConsultantTimetable>(Screen);
            // Each group header holds a single label with the day name.
            Assert.Equal(days, string.Join(" ", List.Groups.Select(g => List.HeaderOf(g).Descendants().OfType<Label>().Single().Text)));
            // Doctor 103 has one 05:00 PM - 07:00 PM row per day.
            Assert.Equal(rows, List.Items.Count(r => RowText(r) == "05:00 PM - 07:00 PM"));
            // The "no timetable" label shows only when there are no rows.
            Assert.Equal(rows == 0, Named<Label>("lblmsg").IsVisible);

            Forms.PressBack();
            Assert.IsType<DoctoreAppointment>(Screen);
        }

        [Fact]
        public void Books_a_slot_with_a_message_sees_it_in_my_appointments_and_cancels_it()
        {
            var day = Next(DayOfWeek.Monday);
            LogIn();
            OpenAppointment(101);
            // The page opens on today's date.
            Assert.Equal(DateTime.Today.ToString("dd-MMMM-yyyy"), Named<Label>("selecteddate").Text);
            Assert.NotEmpty(Rows<procPatientAppointmentAPI_Result>());

            TapDate(day);
            Assert.Equal(day.ToString("dd-MMMM-yyyy"), Named<Label>("selecteddate").Text);
            var slot = Rows<procPatientAppointmentAPI_Result>().First();
            // The Monday's first slot is 09:00 and free.
            Assert.Equal("09:00 Book", RowText(slot));
            Click(List.CellOf(slot).FindByText<Button>("Book"));
            Assert.IsType<ConfirmAppointment>(Screen);
            Assert.Equal(new[] { "Dr. Amina Siddiqui", day.ToString("dd-MM-yyyy"), "09:00", "Muhammad Ali Raza" },
                new[] { "consultantname", "appointmentdate", "appointmenttime", "patientname" }.Select(n => Named<Label>(n).Text));
            Type("Detail", "Fever for three days");
            Tap("Submit");

            Assert.Equal("Confirmed", LastAlert.Title);
            Assert.IsType<Home>(Screen);
            // The store's slot now carries patient code 1001, the account behind 200101.
            var booked = Server.Store.Slots.Single(s => s.intPatientCode == 1001);
            Assert.Equal((101L, day, new TimeSpan(9, 0, 0), "Fever for three days"), (booked.intConsultantCode, booked.dtAppointment, booked.tmAppointmentFrom, booked.strDetail));
            Tap("My Appointments");
            var row = RowText(Rows<procGetPatientAppointmentsAPI_Result>().Single());
            // The appointment row holds doctor, long date, detail and time.
            Assert.All(new[] { "Dr. Amina Siddiqui", day.ToString("dddd, dd MMMM yyyy"), "Fever for three days", "09:00" }, s => Assert.Contains(s, row));

            Forms.PressBack();
            OpenAppointment(101);
            TapDate(day);
            Assert.Equal("09:00 Cancel", RowText(Rows<procPatientAppointmentAPI_Result>()[0]));
            Answer(true);
            Click(List.CellOf(List.Items[0]).FindByText<Button>("Cancel"));
            Assert.Equal("Cancelled", LastAlert.Title);
            // booked is the store's own slot object, so the cancel shows up as a null patient
            // code.
            Assert.Null(booked.intPatientCode);
            Assert.Equal("09:00 Book", RowText(List.Items[0]));
        }

        [Fact]
        public void Slots_taken_by_others_are_Not_Available_and_mine_asks_before_cancelling()
        {
            var day = Next(DayOfWeek.Tuesday);
            AlteTixApi.Slot s1, s2;
            // Doctor 101's second and third Tuesday slots go to another patient and to this one;
            // the change is made under the store's Gate lock.
            lock (Server.Store.Gate)
            {
                var slots = Server.Store.SlotsFor(101, day);
                (s1, s2) = (slots[1], slots[2]);
                (s1.intPatientCode, s1.strName) = (1002, "Sana Tariq");
                (s2.intPatientCode, s2.strName) = (1001, "Muhammad Ali Raza");
            }
            LogIn();
            OpenAppointment(101);
            TapDate(day);

            var rows = Rows<procPatientAppointmentAPI_Result>();
            // Another patient's slot shows only "Not Available", while the user's own shows
            // Cancel.
            Assert.Equal(new[] { "09:00 Book", "Not Available", "10:00 Cancel" }, rows.Take(3).Select(RowText));
            // A taken slot cannot be tapped.
            Assert.False(List.Tap(rows[1]));
            TapRow(rows[2]);
            Assert.Equal("Cancel Appointment", LastAlert.Title);
            // Tapping the user's own slot only asks "Cancel Appointment"; both slots keep their
            // patients.
            Assert.Equal((1002L, 1001L), (s1.intPatientCode, s2.intPatientCode));
            Assert.Equal("10:00 Cancel", RowText(List.Items[2]));
        }

        [Fact]
        public void A_day_without_slots_alerts_No_Slots_and_TimeTable_shows_the_doctors_days()
        {
            var monday = Next(DayOfWeek.Monday);
            LogIn();
            OpenAppointment(103);

            TapDate(monday);
            // The alert names the empty day in dd-MM-yyyy.
            Assert.Equal(("No Slots", "There is no slot available on " + monday.ToString("dd-MM-yyyy")), (LastAlert.Title, LastAlert.Message));
            Assert.Empty(List.Items);
            Tap("TimeTable");
            Assert.IsType<ConsultantTimetable>(Screen);
            // Doctor 103's timetable has three day groups.
            Assert.Equal(3, List.Groups.Count);
        }

        [Fact]
        public void My_appointments_says_so_when_there_are_none()
        {
            LogIn("200102", "sana2020");
            Tap("My Appointments");

            // With no appointments the message label shows and the list is hidden.
            Assert.True(Named<Label>("lblmsg").IsVisible);
            Assert.False(List.IsVisible);
        }
    }
}
