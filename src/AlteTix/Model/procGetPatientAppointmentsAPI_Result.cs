/*
 * Patient appointment row: display name, appointment date, start time as text, and details.
 */
using System;

namespace AlteTix.Model
{
    public class procGetPatientAppointmentsAPI_Result
    {
        public string strDisplayName { get; set; }
        public DateTime dtAppointment { get; set; }
        public string tmAppointmentFrom { get; set; }
        public string strDetail { get; set; }
    }
}
