/*
 * Drives the app's account pages the way a user does: each test taps, types and picks on the shown
 * page, runs the main thread until idle after each gesture, and then checks the top page, the last
 * alert, the values kept in Setings and the server's store and outbox. The helpers here pair one
 * gesture with the RunUntilIdle that must follow it, so no assertion sees a tap that is only half
 * handled. Several tests turn ServerFails on for one action to see its failure alert, then off
 * again to finish the same form. The registration tests share FillRegistration, which stops once
 * the verification code is sent and returns that code.
 */
using System.Text.RegularExpressions;
using AlteTix.Helpers;
using AlteTix.Model;
using AlteTix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    // Login, forgot password, register, logout, change password, profile.
    public class AccountTests : AppTest
    {
        /// <summary>
        /// First throws when no strip item bears the name. The assert fails when Tap returns false.
        /// RunUntilIdle lets the tap's async handlers finish before the caller looks at the page.
        /// </summary>
        void Strip(string name)
        {
            var strip = Named<SfListView>("CategorieslistView");
            Assert.True(strip.Tap(strip.Items.Cast<menu>().First(m => m.name == name)));
            Forms.RunUntilIdle();
        }

        /// <summary>
        /// Text of the Label with that name on the current page. The profile test uses it inside
        /// Select to read nine fields in order.
        /// </summary>
        string Label(string name) => Named<Label>(name).Text;

        [Fact]
        public void Login_greets_the_patient_on_Home_and_keeps_the_patients_values()
        {
            // LogIn with no arguments logs in the patient whose MR no is 200101, as the tuple
            // below shows.
            LogIn();

            Assert.IsType<Home>(Nav.CurrentPage);
            Assert.Equal("Hi, Muhammad Ali Raza", Label("username"));
            Assert.True(Named<Label>("logout").IsVisible);
            Assert.True(Named<StackLayout>("changepasswordstck").IsVisible);
            Assert.True(Named<StackLayout>("userappointmentstck").IsVisible);
            // The four stored values are compared as one tuple, so a failure shows all of them
            // together. The mobile number is kept with its dash.
            Assert.Equal(("1001", "200101", "311-1234567", "12-03-1985"), (Setings.userid, Setings.mrno, Setings.Mobile, Setings.dob));
        }

        [Fact]
        public void Login_refuses_an_empty_field_and_a_wrong_pair()
        {
            LogIn("200101", "");
            Assert.Equal("Please provide the required information", LastAlert.Message);
            // Type adds to the field's text, as the masked phone tests below show, so the empty
            // password becomes "wrong" while the MR no stays.
            Type("EntryPassword", "wrong");
            Assert.True(Named<Image>("loginbtn").Tap());
            Forms.RunUntilIdle();

            Assert.Equal("The user name or password is incorrect.", LastAlert.Message);
            Assert.IsType<Logins>(Nav.CurrentPage);
            // A refused login leaves the access token as an empty string, the same value logout
            // leaves.
            Assert.Equal("", Setings.AccessToken);
        }

        [Fact]
        public void Forgot_password_sends_a_new_password_by_SMS_that_logs_in_and_an_unknown_MR_no_is_not_found()
        {
            Tap("Profile");
            Tap("Login");
            Tap("Forgot Password?");
            Type("Mrno", "999999");
            Tap("Submit");
            Assert.Equal("Not Found", LastAlert.Title);

            // Back closes the form. The reopened form's MR no field must start empty for the typed
            // 200101 to find the patient.
            Forms.PressBack();
            Tap("Forgot Password?");
            Type("Mrno", "200101");
            // With the server failing, Submit gives the retry alert and leaves the form open, so
            // the next Submit is sent again.
            ServerFails(true);
            Tap("Submit");
            Assert.Equal("Something went wrong. Please try again", LastAlert.Message);
            ServerFails(false);
            Tap("Submit");

            Assert.Equal("Password Recovered", LastAlert.Title);
            // Exactly one SMS goes to the patient's number, addressed without its dash. The new
            // password is the word after "New password: " in its body.
            var sms = Assert.Single(Server.Store.SmsTo("3111234567"));
            var password = Regex.Match(sms.Body, @"New password: (\w+)").Groups[1].Value;
            LogIn("200101", password);
            Assert.Equal("Hi, Muhammad Ali Raza", Label("username"));
        }

        [Fact]
        public void Logout_asks_first_and_Yes_leaves_a_guest_Home()
        {
            LogIn();
            Tap("Logout");
            Assert.Equal("Are you sure you want to logout?", LastAlert.Message);
            Assert.Equal("Hi, Muhammad Ali Raza", Label("username"));

            // The greeting still shown proves the first question was turned down. After
            // Answer(true) the same tap logs out.
            Answer(true);
            Tap("Logout");

            Assert.IsType<Home>(Nav.CurrentPage);
            Assert.False(Named<Label>("username").IsVisible);
            Assert.False(Named<StackLayout>("changepasswordstck").IsVisible);
            Assert.Equal(("", ""), (Setings.AccessToken, Setings.userid));
            // As a guest, Reports leads to MainLogin instead of the reports.
            Tap("Reports");
            Assert.IsType<MainLogin>(Nav.CurrentPage);
        }

        [Fact]
        public void Change_password_checks_length_and_match_then_the_new_one_logs_in()
        {
            LogIn();
            Tap("Change Password");
            // Three characters fail the length check on the new password. Appending "d" makes
            // "abcd", which passes, and the check moves on to the confirmation.
            Type("newpassword", "abc");
            Tap("Submit");
            Assert.Equal("New Password", LastAlert.Title);
            Type("newpassword", "d");
            Type("confirmpassword", "abc");
            Tap("Submit");
            Assert.Equal("Confirm Password", LastAlert.Title);
            // Appending "e" makes "abce": long enough, but different from "abcd", so the mismatch
            // alert comes.
            Type("confirmpassword", "e");
            Tap("Submit");
            Assert.Equal("Password mismatch", LastAlert.Title);
            // Back and reopening must give empty fields, since "abcd" is typed into both again
            // from nothing.
            Forms.PressBack();
            Tap("Change Password");
            Type("newpassword", "abcd");
            Type("confirmpassword", "abcd");
            ServerFails(true);
            Tap("Submit");
            Assert.Equal("Password not updated", LastAlert.Message);
            // A failed update keeps ChangePassword on top with both entries filled, so the next
            // Submit retries the same pair.
            Assert.IsType<ChangePassword>(Nav.CurrentPage);
            ServerFails(false);
            Tap("Submit");

            Assert.Equal("Password updated successfully", LastAlert.Message);
            Assert.Equal("abcd", Server.Store.PatientByMrNo("200101").strPassword);
            Answer(true);
            Tap("Logout");
            LogIn("200101", "abcd");
            Assert.Equal("Hi, Muhammad Ali Raza", Label("username"));
        }

        [Fact]
        public void Profile_shows_the_logged_in_patients_values_from_the_Home_tile_and_the_menu_strip()
        {
            // This is a second patient, so the profile values cannot come from the default login.
            LogIn("200102", "sana2020");
            Tap("Profile");
            Assert.IsType<Profile>(Nav.CurrentPage);
            // The label names and the expected texts are matched by position, so both arrays must
            // keep the same order.
            Assert.Equal(new[] { "Sana Usman", "200102", "Tariq Mehmood", "Usman Ahmed", "05-11-1992", "37405-7654321-2", "House 7, Lane 3, Saddar, Rawalpindi", "sana.usman@example.pk", "321-9876543" },
                new[] { "patientname", "mrno", "fathername", "husbandname", "dob", "cnic", "address", "email", "mobileno" }.Select(Label));

            // Back returns to Home. The menu strip on Change Password must reach the same Profile.
            Forms.PressBack();
            Tap("Change Password");
            Strip("Profile");
            Assert.IsType<Profile>(Nav.CurrentPage);
            Assert.Equal("Sana Usman", Label("patientname"));
        }

        /// <summary>
        /// Each picker on the registration page is reached by focusing its text field first, as a
        /// user taps it. Focus must return true, and its handlers run before the picker is used.
        /// </summary>
        void Focus(string field) { Assert.True(Named<Entry>(field).Focus()); Forms.RunUntilIdle(); }

        /// <summary>
        /// The birth date picked here is the one the register test later finds on the stored
        /// patient.
        /// </summary>
        void ChooseDob() { Focus("dobtext"); Assert.True(Named<DatePicker>("dob").Choose(new DateTime(1995, 7, 20))); Forms.RunUntilIdle(); }

        /// <summary>
        /// Fails the test when Choose returns false, which happens for an item text the picker does
        /// not hold.
        /// </summary>
        void Pick(string field, string picker, string item)
        {
            Focus(field);
            Assert.True(Named<Picker>(picker).Choose(item));
            Forms.RunUntilIdle();
        }

        /// <summary>
        /// Submits the form once through the register image and lets every handler finish.
        /// </summary>
        void Register() { Assert.True(Named<Image>("registerbtn").Tap()); Forms.RunUntilIdle(); }

        // Fills Registers the way a new patient does, up to the verification code.
        string FillRegistration(string cnic = "3520212345671")
        {
            Tap("Profile");
            Tap("Register");
            Pick("titletext", "title", "Ms");
            Type("firstname", "Ayesha");
            Type("lastname", "Khan");
            Type("fathername", "Imran Khan");
            Type("email", "ayesha@example.pk");
            Pick("gendertext", "gender", "Female");
            ChooseDob();
            Type("addresstext", "House 3, G-9/1, Islamabad");
            Type("cnic", cnic);
            Pick("maritalstatustext", "maritalstatus", "Single");
            Focus("citytext");
            // Typing "pindi" into the search field must narrow the city list to exactly one city
            // before its row is tapped.
            Type("medicine", "pindi");
            var city = Named<ListView>("city");
            Assert.Equal(new[] { "Rawalpindi" }, city.Items.Cast<tblCity>().Select(c => c.strName));
            Assert.True(city.Tap(city.Items[0]));
            Forms.RunUntilIdle();
            Type("contact", "3001234567");
            // Get Code asks before sending, so the answer must be set to accept first.
            Answer(true);
            Tap("Get Code");
            // The code is the first run of four digits in the single SMS to the phone, which is
            // addressed without dashes.
            return Regex.Match(Assert.Single(Server.Store.SmsTo("3001234567")).Body, @"\d{4}").Value;
        }

        [Fact]
        public void Register_sends_the_code_registers_logs_in_and_the_new_pair_logs_in_again()
        {
            var code = FillRegistration();
            // The same code also goes out by mail to the address typed.
            Assert.Contains(code, Assert.Single(Server.Store.MailTo("ayesha@example.pk")).Body);
            // The city field shows the tapped city's name. The phone and the CNIC show masked with
            // dashes.
            Assert.Equal(("Rawalpindi", "300-1234567", "35202-1234567-1"), (Named<Entry>("citytext").Text, Named<Entry>("contact").Text, Named<Entry>("cnic").Text));
            Type("verificationcode", code);
            Register();

            Assert.Equal("Register Successful", LastAlert.Title);
            var patient = Server.Store.Patients.Last();
            // The stored patient carries city code 276 for the tapped Rawalpindi, the phone
            // without dashes, and the date picked in ChooseDob.
            Assert.Equal(("Ayesha Khan", 276, "3001234567", new DateTime(1995, 7, 20)), (patient.strDisplayName, patient.intCityCode, patient.strMobileNo, patient.dtBirth));
            // The success alert gives the new MR no and password on two lines. The logout and
            // login below reuse them.
            Assert.Contains($"record no - {patient.strMrNo}\nYour password - {patient.strPassword}", LastAlert.Message);
            Assert.IsType<Home>(Nav.CurrentPage);
            Assert.Equal("Hi, Ayesha Khan", Label("username"));
            Answer(true);
            Tap("Logout");
            LogIn(patient.strMrNo, patient.strPassword);
            Assert.Equal("Hi, Ayesha Khan", Label("username"));
        }
    

        [Fact]
        public void Register_checks_each_field_in_the_pages_order_and_a_wrong_code_registers_nothing()
        {
            Tap("Profile");
            Tap("Register");
            // Each step fills a little more and then submits, and its title is the alert that must
            // follow, so the list spells out the page's order of checks. Two letters fail a name
            // and appending letters passes it. An empty CNIC skips to Marital Status, while 5 or
            // 12 digits give CNIC until the thirteenth. Married asks nothing of an empty husband
            // name, but "Bi" fails. With every field valid and no code, the result is Verification
            // Failed.
            var steps = new (Action fill, string title)[]
            {
                (() => { }, "Title"),
                (() => Pick("titletext", "title", "Mrs"), "First Name"),
                (() => Type("firstname", "Sa"), "First Name"),
                (() => { Type("firstname", "ra"); Type("middlename", "Ba"); }, "Middle Name"),
                (() => { Type("middlename", "no"); Type("lastname", "Ma"); }, "Last Name"),
                (() => Type("lastname", "lik"), "Father Name"),
                (() => Type("fathername", "Aslam"), "Email"),
                (() => Type("email", "sara@"), "Email"),
                (() => Type("email", "example.pk"), "Gender"),
                (() => Pick("gendertext", "gender", "Female"), "DOB"),
                (ChooseDob, "Address"),
                (() => Type("addresstext", "F-8"), "Marital Status"),
                (() => Type("cnic", "35202"), "CNIC"),
                (() => Type("cnic", "7654321"), "CNIC"),
                (() => Type("cnic", "9"), "Marital Status"),
                (() => Pick("maritalstatustext", "maritalstatus", "Married"), "City"),
                (() => Type("husbandname", "Bi"), "Husband Name"),
                (() => Type("husbandname", "lal"), "City"),
                (() => { Focus("citytext"); Assert.True(Named<ListView>("city").Tap(Named<ListView>("city").Items[0])); }, "Phone No"),
                (() => Type("contact", "300123"), "Phone No"),
                (() => Type("contact", "4567"), "Verification Failed"),
            };
            // Assert.Equal enumerates the Select once. That runs each step in order and takes the
            // last alert's title after each submit, so a failure shows the whole sequence.
            Assert.Equal(steps.Select(s => s.title), steps.Select(s => { s.fill(); Forms.RunUntilIdle(); Register(); return LastAlert.Title; }));
            // A wrong code stores nothing. The store still holds its two patients, the count the
            // CNIC test also expects.
            Type("verificationcode", "0000");
            Register();
            Assert.Equal("Verification Code not matched", LastAlert.Message);
            Assert.Equal(2, Server.Store.Patients.Count);
        }
    

        [Fact]
        public void Register_refuses_a_CNIC_that_is_already_registered()
        {
            // The code is sent as usual for this CNIC. The duplicate check comes only at Register.
            var code = FillRegistration("3740512345671");
            Type("verificationcode", code);
            // The first Register hits the failing server and gives the try-later alert. The retry
            // then reaches the CNIC check.
            ServerFails(true);
            Register();
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            ServerFails(false);
            Register();

            Assert.Equal(("CNIC", "A patient with same CNIC already registered."), (LastAlert.Title, LastAlert.Message));
            Assert.Equal(2, Server.Store.Patients.Count);
            // The refusal leaves the form open on Registers.
            Assert.IsType<Registers>(Nav.CurrentPage);
        }

        [Fact]
        public void Get_code_needs_a_masked_phone_and_an_email_and_asks_before_sending()
        {
            Tap("Profile");
            Tap("Register");
            // Eight digits are too few for Get Code.
            Type("contact", "30012345");
            Tap("Get Code");
            Assert.Equal("Phone No", LastAlert.Title);
            Type("contact", "6789");
            // Twelve digits typed in all show as ten behind the mask. In the same way, sixteen
            // CNIC digits below keep thirteen.
            Assert.Equal("300-1234567", Named<Entry>("contact").Text);
            Type("cnic", "3520212345671999");
            Assert.Equal("35202-1234567-1", Named<Entry>("cnic").Text);
            Tap("Get Code");
            Assert.Equal("Email", LastAlert.Title);
            // An address with a space fails the email check. Gesture then sets the text outright,
            // since Type would append to the refused value.
            Type("email", "to a@b.pk");
            Tap("Get Code");
            Assert.Equal("Email", LastAlert.Title);
            Forms.Gesture(() => Named<Entry>("email").Text = "a@b.pk");
            Tap("Get Code");

            // While the question is answered with cancel, nothing is sent.
            Assert.Equal("Are you sure to get verification code on this 300-1234567", LastAlert.Message);
            Assert.Empty(Server.Store.Outbox);
            Answer(true);
            ServerFails(true);
            Tap("Get Code");
            Assert.Equal("Something went wrong. Please try again", LastAlert.Message);
            ServerFails(false);
            Tap("Get Code");
            Assert.Equal("A verification code has been sent on your Email and Mobile No", LastAlert.Message);
            // A send posts the SMS first and the email second.
            Assert.Equal(new[] { "sms", "email" }, Server.Store.Outbox.Select(m => m.Kind));

            Forms.Gesture(() => Named<Entry>("contact").Text = ""); // a stray dot leaves nine digits: no success is claimed
            Type("contact", "300123456.");
            // With the recorded alerts cleared, the count shows that this tap raised exactly two
            // alerts, the last being Not Found, so no success alert comes after it.
            Forms.Alerts.Clear();
            Tap("Get Code");
            Assert.Equal(("Not Found", 2), (LastAlert.Title, Forms.Alerts.Count));
        }
    }
}
