/*
 * Links a patient code to its Android and iOS push tokens.
 */
namespace AlteTix.Model
{
    public class tblPatientDetail
    {
        public long intPatientCode { get; set; }
        public string strAndroidToken { get; set; }
        public string strIOSToken { get; set; }
    }
}
