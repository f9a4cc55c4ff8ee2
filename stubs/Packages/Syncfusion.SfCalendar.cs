// Stand-in for Syncfusion's SfCalendar for Xamarin.Forms (a paid package, not served here): own code
// written from the app's calls, not the vendor's. A headless month calendar: it keeps the selected date
// and its settings; Tap is the user's gesture on a day, which selects it and raises OnCalendarTapped.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarTappedEventArgs : EventArgs
    {
        public DateTime DateTime { get; set; }
    }

    public class MonthViewSettings
    {
        public double DayHeight { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color InlineBackgroundColor { get; set; }
        public Color DateSelectionColor { get; set; }
        public Color TodayTextColor { get; set; }
        public Color InlineTextColor { get; set; }
        public Color SelectedDayTextColor { get; set; }
    }

    public class SfCalendar : View
    {
        DateTime selectedDate = DateTime.Today;

        public DateTime SelectedDate
        {
            get => selectedDate;
            set { selectedDate = value; OnPropertyChanged(); }
        }

        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public double HeaderHeight { get; set; }
        public MonthViewSettings MonthViewSettings { get; set; } = new MonthViewSettings();

        public event EventHandler<CalendarTappedEventArgs> OnCalendarTapped;

        /// <summary>The user taps a day: nothing on a calendar that cannot be used or before MinDate's day.</summary>
        public void Tap(DateTime date)
        {
            if (!CanInteract || date.Date < MinDate.Date) return;
            SelectedDate = date.Date;
            Forms.Gesture(() => OnCalendarTapped?.Invoke(this, new CalendarTappedEventArgs { DateTime = date.Date }));
        }
    }
}
