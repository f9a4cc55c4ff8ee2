/*
 * Shows an image from raw bytes full-screen with no navigation bar. A tap closes the page, a
 * button turns the image, and the hardware back button is ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ImageZoomPopup : ContentPage
    {
        Task<bool> action;

        public ImageZoomPopup(byte[] imagezoom)
        {
            InitializeComponent();

            var stream = new MemoryStream(imagezoom);
            prescimage.Source = ImageSource.FromStream(() => stream);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void Handle_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            // RotateTo sets an absolute angle of 90 degrees over 250 ms, so repeated clicks leave
            // the image where it is.
            await prescimage.RotateTo(90, 250);
            prescimage.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled.
            return true;
        }
    }
}
