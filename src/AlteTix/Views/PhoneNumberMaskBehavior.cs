/*
 * Behavior that puts a dash at index 3 of an Entry's text as it grows and limits the text to 11
 * characters.
 */
using Xamarin.Forms;

namespace AlteTix.Views
{
    public class PhoneNumberMaskBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only growing text is reformatted, so deleting past the dash is allowed.
            if (e.NewTextValue == null || e.NewTextValue.Length <= (e.OldTextValue?.Length ?? 0))
                return;

            var entry = (Entry)sender;
            var text = entry.Text ?? "";
            // Typing 0300 becomes 030-0; the 11-character limit leaves room for seven characters
            // after the dash.
            if (text.Length > 3 && text[3] != '-')
                text = text.Insert(3, "-");
            if (text.Length > 11)
                text = text.Substring(0, 11);
            if (text != entry.Text)
                entry.Text = text;
        }
    }
}
