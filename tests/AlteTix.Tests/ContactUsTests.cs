/*
 * Tests the Contact Us form, reached from Home or from the menu strip on other pages. A logged-in
 * patient sees the strip, and name, email and phone are filled in from their stored details. A
 * guest gets empty fields and no strip. Submit checks fields in page order and titles each alert
 * with the failing field. Only a valid form sends a mail to the hospital's address in the server's
 * store.
 */
using AlteTix.Model;
using AlteTix.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    // Contact us.
    public class ContactUsTests : AppTest
    {
        /// <summary>
        /// Reads an Entry or Editor by name; a guest's fields read null.
        /// </summary>
        string Text(string name) => Named<InputView>(name).Text;
        bool StripShown => Named<StackLayout>("stckvisible").IsVisible;

        [Fact]
        public void A_patient_writes_from_Home_with_the_stored_details_and_the_message_reaches_the_hospital()
        {
            LogIn();
            Tap("Contact Us");
            Assert.True(StripShown);
            // Attaching a file is disabled on this page.
            Assert.False(Screen.FindByText<View>("Pick File").CanInteract);
            Assert.Equal(("Muhammad Ali Raza", "ali.raza@example.pk", "311-1234567"), (Text("firstname"), Text("email"), Text("contact")));
            Type("subject", "Report delay");
            Type("addresslshipping", "My report is late.");
            // While the server fails, the alert and the message label report it, the spinner is
            // hidden and the page stays.
            ServerFails(true);
            Tap("Submit");
            Assert.Equal(("Something went wrong. Please try again", "Send message failed"), (LastAlert.Message, Named<Label>("message").Text));
            Assert.False(Named<ActivityIndicator>("activity").IsVisible);
            Assert.IsType<ContactUs>(Nav.CurrentPage);
            ServerFails(false);
            Tap("Submit");

            Assert.Equal("Email sent successfully. We will contact you soon.", LastAlert.Message);
            Assert.IsType<Home>(Nav.CurrentPage);
            var mail = Assert.Single(Server.Store.MailTo(Server.Store.HospitalEmail));
            Assert.Equal("Report delay", mail.Subject);
            // The body lists name, e-mail and phone on separate lines, then a blank line, then the
            // message.
            Assert.Equal("Name: Muhammad Ali Raza\nE-mail: ali.raza@example.pk\nPhone: 311-1234567\n\nMy report is late.", mail.Body);
            Assert.Null(mail.Attachment);
        }

        [Fact]
        public void The_menu_strip_and_the_details_show_only_when_logged_in()
        {
            Tap("Contact Us");
            Assert.False(StripShown);
            Assert.Null(Text("firstname"));

            Forms.PressBack();
            LogIn("200102", "sana2020");
            Tap("Doctors");
            var strip = Named<SfListView>("CategorieslistView");
            // The strip is a Syncfusion list of menu items; tapping "Contact Us" opens the form
            // with the stored details.
            Assert.True(strip.Tap(strip.Items.Cast<menu>().First(m => m.name == "Contact Us")));
            Forms.RunUntilIdle();
            Assert.IsType<ContactUs>(Nav.CurrentPage);
            Assert.True(StripShown);
            Assert.Equal("sana.usman@example.pk", Text("email"));

            Forms.PressBack();
            Forms.PressBack();
            // Accepts the logout confirmation in advance.
            Answer(true);
            Tap("Logout");
            Tap("Contact Us");
            Assert.False(StripShown);
            Assert.Null(Text("email"));
        }

        [Fact]
        public void Each_field_is_checked_in_the_pages_order_and_nothing_is_sent()
        {
            Tap("Contact Us");
            Type("firstname", "Al1");
            Tap("Submit");
            // A digit in the first name fails the first check.
            Assert.Equal("First Name", LastAlert.Title);
            // Going back and reopening gives an empty form.
            Forms.PressBack();
            Tap("Contact Us");
            var steps = new (string field, string text, string title)[]
            {
                ("firstname", "Al", "First Name"), ("firstname", "i", "Email"), ("email", "ali@", "Email"),
                ("email", "x.pk", "Phone No"), ("contact", "300123", "Phone No"), ("contact", "4567", "Subject"),
                ("subject", "Hello", "Message"),
            };
            Assert.Equal(steps.Select(s => s.title), steps.Select(s => { Type(s.field, s.text); Tap("Submit"); return LastAlert.Title; }));
            // The typed "3001234567" gets its dash inserted after three digits.
            Assert.Equal("300-1234567", Text("contact"));
            Forms.Gesture(() => Named<Entry>("email").Text = "Mail: ali@x.pk"); // an address with words around it
            Tap("Submit");
            Assert.Equal("Email", LastAlert.Title);
            // An empty outbox shows no mail left the app during all the failed submits.
            Assert.Empty(Server.Store.Outbox);
        }
    }
}
