/*
 * Entry page offering login or registration; its two button handlers push the Logins page or the
 * Registers page onto this page's navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainLogin : ContentPage
    {
        public MainLogin()
        {
            InitializeComponent();
        }

        private async void Handle_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Logins());
        }

        private async void Handle_Clicked_1(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Registers());
        }
    }
}
