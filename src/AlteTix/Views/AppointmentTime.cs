/*
 * Wraps one settable string property, tim, in a plain class.
 */
using AlteTix.Helpers;
using SQLite;

namespace AlteTix.Views
{
    public class AppointmentTime
    {
        public string tim { get; set; }

        /// <summary>
        /// tim stays null until a caller assigns it.
        /// </summary>
        public AppointmentTime()
        {
        }
    }

}
