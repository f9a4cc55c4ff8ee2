/*
 * Sector record: a numeric code and its name.
 */
namespace AlteTix.Model
{
    public class tblSector
    {
        public int intSectorCode { get; set; }
        public string strName { get; set; }
    }
}
