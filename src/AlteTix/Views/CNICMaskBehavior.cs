/*
 * Behavior that inserts dashes into an Entry's text as it grows: one at index 5 and one at index
 * 13, with the text cut at 15 characters.
 */
using Xamarin.Forms;

namespace AlteTix.Views
{
    public class CNICMaskBehavior : Behavior<Entry>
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
            // Text that does not grow is left alone, so backspacing over a dash works.
            if (e.NewTextValue == null || e.NewTextValue.Length <= (e.OldTextValue?.Length ?? 0))
                return;

            var entry = (Entry)sender;
            var text = entry.Text ?? "";
            // Typing the 14th character after 12345-1234567 gives 12345-1234567-8. The event that
            // setting Text raises again then finds nothing to change.
            if (text.Length > 5 && text[5] != '-')
                text = text.Insert(5, "-");
            if (text.Length > 13 && text[13] != '-')
                text = text.Insert(13, "-");
            if (text.Length > 15)
                text = text.Substring(0, 15);
            if (text != entry.Text)
                entry.Text = text;
        }
    }
}
