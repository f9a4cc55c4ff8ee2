/*
 * Shipping address record: its id, the owning user's code, first and last name, city code, email,
 * mobile number and street address.
 */
namespace AlteTix.Model
{
    public class tblShippingAddress
    {
        public int intId { get; set; }
        public int intUserCode { get; set; }
        public string strFirstName { get; set; }
        public string strLastName { get; set; }
        public string intCityCode { get; set; }
        public string strEmail { get; set; }
        public string strMobileNo { get; set; }
        public string strAddress { get; set; }
    }
}
