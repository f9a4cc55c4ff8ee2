/*
 * Service row from the services API, also used as the local SQLite cart table.
 */
using SQLite;

namespace AlteTix.Model
{
    public class procGetServices_Result
    {
        [PrimaryKey]
        public long intServiceCode { get; set; }
        public string strServiceName { get; set; }
        public decimal numOPDRate { get; set; }
        public int qty { get; set; }

        /// <summary>
        /// Computed and not stored; a qty of 3 at a rate of 500 gives 1500.
        /// </summary>
        [Ignore]
        public decimal total_price => qty * numOPDRate;
    }
}
