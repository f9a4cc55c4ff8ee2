/*
 * Consultant row from the consultant list API, with the picture as raw bytes.
 */
namespace AlteTix.Model
{
    public class procConsultantListForMobileAPI_Result
    {
        public long intConsultantCode { get; set; }
        public string strFullName { get; set; }
        public string strQualification { get; set; }
        public string strSpecialityName { get; set; }
        /// <summary>
        /// These bytes can be shown through ByteArrayToImageSourceConverter.
        /// </summary>
        public byte[] vbrPicutre { get; set; }
        public bool bolIsAppointmentRequired { get; set; }
    }
}
