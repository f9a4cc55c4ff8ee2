/*
 * A plain data holder for one order line, with a service code and name, an OPD rate as a decimal,
 * an integer quantity and a string named deletevisible.
 */
namespace AlteTix.Model
{
    public class tblOrderDetail
    {
        public long intOrderDetailId { get; set; }
        public long intServiceCode { get; set; }
        public string strServiceName { get; set; }
        public decimal numOPDRate { get; set; }
        public int intQty { get; set; }
        public string deletevisible { get; set; }
    }
}
