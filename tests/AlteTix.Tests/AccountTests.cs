using System.Text.RegularExpressions;
using AlteTix.Helpers;
using AlteTix.Model;
using AlteTix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    // Jobs 2 to 5: login, forgot password, register, logout, change password, profile.
    public class AccountTests : AppTest
    {
        void Strip(string name)
        {
            var strip = Named<SfListView>("CategorieslistView");
            Assert.True(strip.Tap(strip.Items.Cast<menu>().First(m => m.name == name)));
            Forms.RunUntilIdle();
        }

        string Label(string name) => Named<Label>(name).Text;

        [Fact]
        public void Login_greets_the_patient_on_Home_and_keeps_the_patients_values()
        {
            LogIn();

            Assert.IsType<Home>(Nav.CurrentPage);
            Assert.Equal("Hi, Muhammad Ali Raza", Label("username"));
            Assert.True(Named<Label>("logout").IsVisible);
            Assert.True(Named<StackLayout>("changepasswordstck").IsVisible);
            Assert.True(Named<StackLayout>("userappointmentstck").IsVisible);
            Assert.Equal(("1001", "200101", "311-1234567", "12-03-1985"), (Setings.userid, Setings.mrno, Setings.Mobile, Setings.dob));
        }

        [Fact]
        public void Login_refuses_an_empty_field_and_a_wrong_pair()
        {
            LogIn("200101", "");
            Assert.Equal("Please provide the required information", LastAlert.Message);
            Type("EntryPassword", "wrong");
            Assert.True(Named<Image>("loginbtn").Tap());
            Forms.RunUntilIdle();

            Assert.Equal("The user name or password is incorrect.", LastAlert.Message);
            Assert.IsType<Logins>(Nav.CurrentPage);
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

            Forms.PressBack();
            Tap("Forgot Password?");
            Type("Mrno", "200101");
            Tap("Submit");

            Assert.Equal("Password Recovered", LastAlert.Title);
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

            Answer(true);
            Tap("Logout");

            Assert.IsType<Home>(Nav.CurrentPage);
            Assert.False(Named<Label>("username").IsVisible);
            Assert.False(Named<StackLayout>("changepasswordstck").IsVisible);
            Assert.Equal(("", ""), (Setings.AccessToken, Setings.userid));
            Tap("Reports");
            Assert.IsType<MainLogin>(Nav.CurrentPage);
        }

        [Fact]
        public void Change_password_checks_length_and_match_then_the_new_one_logs_in()
        {
            LogIn();
            Tap("Change Password");
            Type("newpassword", "abc");
            Tap("Submit");
            Assert.Equal("New Password", LastAlert.Title);
            Type("newpassword", "d");
            Type("confirmpassword", "abc");
            Tap("Submit");
            Assert.Equal("Confirm Password", LastAlert.Title);
            Type("confirmpassword", "e");
            Tap("Submit");
            Assert.Equal("Password mismatch", LastAlert.Title);
            Forms.PressBack();
            Tap("Change Password");
            Type("newpassword", "abcd");
            Type("confirmpassword", "abcd");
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
            LogIn("200102", "sana2020");
            Tap("Profile");
            Assert.IsType<Profile>(Nav.CurrentPage);
            Assert.Equal(new[] { "Sana Usman", "200102", "Tariq Mehmood", "Usman Ahmed", "05-11-1992", "37405-7654321-2", "House 7, Lane 3, Saddar, Rawalpindi", "sana.usman@example.pk", "321-9876543" },
                new[] { "patientname", "mrno", "fathername", "husbandname", "dob", "cnic", "address", "email", "mobileno" }.Select(Label));

            Forms.PressBack();
            Tap("Change Password");
            Strip("Profile");
            Assert.IsType<Profile>(Nav.CurrentPage);
            Assert.Equal("Sana Usman", Label("patientname"));
        }
    }
}
