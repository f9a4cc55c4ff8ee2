/*
 * Checks the guest start: the app opens on Home with the username and logout labels hidden, and
 * Reports and each listed tile that needs a patient send a guest to MainLogin.
 */
using AlteTix.Views;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void App_starts_on_Home_as_a_guest_and_a_guest_tap_on_Reports_opens_MainLogin()
        {
            var home = Assert.IsType<Home>(Nav.CurrentPage);
            Assert.False(Named<Label>("username").IsVisible);
            Assert.False(Named<Label>("logout").IsVisible);

            Tap("Reports");

            Assert.IsType<MainLogin>(Nav.CurrentPage);
        }

        [Theory]
        [InlineData("Appointments")]
        [InlineData("Profile")]
        [InlineData("Request Sample")]
        [InlineData("Lab Services")]
        public void Tiles_that_need_a_patient_open_MainLogin_for_a_guest(string tile)
        {
            Tap(tile);

            Assert.IsType<MainLogin>(Nav.CurrentPage);
        }
    }
}
