/*
 * A Xamarin.Forms page whose constructor only builds its layout from the XAML-compiled markup
 * through InitializeComponent; it adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorProfile : ContentPage
    {
        public DoctorProfile()
        {
            InitializeComponent();
        }
    }
}
