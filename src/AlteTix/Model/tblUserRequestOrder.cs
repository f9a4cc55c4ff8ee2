/*
 * Order request from a patient: remarks and prescription image bytes, address with sector code,
 * block and street, MR number and status, and the location as longitude and latitude doubles.
 */
namespace AlteTix.Model
{
    public class tblUserRequestOrder
    {
        public string strRemarks { get; set; }
        public byte[] vbrPrescription { get; set; }
        public string strAddress { get; set; }
        public long intPatientCode { get; set; }
        public string strMrNo { get; set; }
        public int intStatus { get; set; }
        public int intSectorCode { get; set; }
        public string strBlock { get; set; }
        public string strStreet { get; set; }
        public double dblLongitude { get; set; }
        public double dblLatitude { get; set; }
    }
}
