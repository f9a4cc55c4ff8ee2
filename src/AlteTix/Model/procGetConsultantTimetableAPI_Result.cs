/*
 * Timetable row for a consultant: a day name and a second string.
 */
namespace AlteTix.Model
{
    public class procGetConsultantTimetableAPI_Result
    {
        public string strDay { get; set; }
        public string NewProperty { get; set; }
    }
}
