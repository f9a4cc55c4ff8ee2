/*
 * Profile page that fills its labels from Setings once, when it is constructed. Unset values show
 * as empty text, and later changes appear only in a newly created page.
 */
using AlteTix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlteTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        public Profile()
        {
            InitializeComponent();
            patientname.Text = Setings.DisplayName;
            mrno.Text = Setings.mrno;
            fathername.Text = Setings.fathername;
            husbandname.Text = Setings.husbandname;
            dob.Text = Setings.dob;
            cnic.Text = Setings.cnic;
            address.Text = Setings.address;
            email.Text = Setings.email;
            mobileno.Text = Setings.Mobile;
        }
    }
}
