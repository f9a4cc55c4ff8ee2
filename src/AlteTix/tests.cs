/*
 * Carries a name, date and status that are fixed after construction. Only BackgroundColor can be
 * changed later by callers.
 */
using System;
using Xamarin.Forms;

namespace AlteTix
{
    public class tests
    {
        public tests(string name, DateTime date, string status, Color backgroundColor)
        {
            Name = name;
            Date = date;
            Status = status;
            BackgroundColor = backgroundColor;
        }

        public string Name { get; private set; }
        public DateTime Date { get; private set; }
        public string Status { get; private set; }
        public Color BackgroundColor { get; set; }
    }
}
