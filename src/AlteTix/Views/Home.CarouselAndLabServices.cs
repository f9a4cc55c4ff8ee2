/*
 * Builds the carousel's item template, which shows each item's image bound to its ImageUrl. It
 * also sends a tap to the service list when an access token is stored, or to the login page
 * otherwise.
 */
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    public partial class Home : ContentPage
    {
		private static DataTemplate CreateCarouselTemplate()
		{
			return new DataTemplate(() =>
			{
				var image = new Image { Aspect = Aspect.Fill };
				image.SetBinding(Image.SourceProperty, "ImageUrl");
				return image;
			});
		}

        private async void Handle_Tapped_10(object sender, System.EventArgs e)
        {
            // A null or empty token counts as signed out.
            if (!string.IsNullOrEmpty(Helpers.Setings.AccessToken))
            {
                await Navigation.PushAsync(new ServiceList());
            }
            else
            {
                await Navigation.PushAsync(new MainLogin());
            }
        }
    }
}
