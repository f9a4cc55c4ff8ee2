/*
 * Appointment slot row: appointment code, optional patient code, name and start time text, plus
 * visibility, background, enabled and colour values carried as strings.
 */
namespace AlteTix.Model
{
    public class procPatientAppointmentAPI_Result
    {
        public long intPatientAppointmentCode { get; set; }
        public long? intPatientCode { get; set; }
        public string strName { get; set; }
        public string tmAppointmentFrom { get; set; }
        public string visible { get; set; }
        public string bckgroundcolor { get; set; }
        public string enabled { get; set; }
        public string isvisible { get; set; }
        public string color { get; set; }
    }
}
