/*
 * Behavior that trims an Entry's text to MaxLength characters whenever the text changes.
 */
using Xamarin.Forms;

namespace AlteTix.Views
{
    public class EntryLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Zero or a negative value means no limit.
        /// </summary>
        public int MaxLength { get; set; }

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

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // With MaxLength 4, pasting 123456 leaves 1234; the event raised by that assignment
            // then passes without change.
            if (MaxLength > 0 && entry.Text != null && entry.Text.Length > MaxLength)
                entry.Text = entry.Text.Substring(0, MaxLength);
        }
    }
}
