/*
 * City record: its code, its province's code, a name and a display name.
 */
namespace AlteTix.Model
{
    public class tblCity
    {
        public int intCityCode { get; set; }
        public int intProvinceCode { get; set; }
        public string strName { get; set; }
        public string strDisplayName { get; set; }
    }
}
