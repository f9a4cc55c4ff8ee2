/*
 * A TimePicker subclass that adds nothing and behaves as TimePicker.
 */
using Xamarin.Forms;

namespace AlteTix.CustomControls
{
    public class CustomTimePicker24H : TimePicker
    {
    }
}
