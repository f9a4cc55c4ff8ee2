/*
 * An Entry subclass that adds nothing and behaves exactly as Entry.
 */
using Xamarin.Forms;

namespace AlteTix
{
    public class CustomEntry : Entry
    {
    }
}
