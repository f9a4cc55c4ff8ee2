/*
 * Order record that Payment builds and posts as JSON. It holds patient, address and price fields
 * with the detail lines, followed by strings such as status text, colour and messages.
 */
using System;
using System.Collections.Generic;

namespace AlteTix.Model
{
    public class tblOrder
    {
        public int intOrderId { get; set; }
        public string strOrderCode { get; set; }
        public int intInvoiceNo { get; set; }
        public long intPatientCode { get; set; }
        public string strMrNo { get; set; }
        public int intAddressId { get; set; }
        public decimal dblProductTotalPrice { get; set; }
        /// <summary>
        /// A whole number; Payment's shipping charge is either 200 or 0.
        /// </summary>
        public int intShippingPrice { get; set; }
        /// <summary>
        /// Payment sets this to the product total plus shipping, for example 900 + 200 = 1100.
        /// </summary>
        public decimal dblTotalPrice { get; set; }
        public DateTime dtOrderDate { get; set; }
        public int intStatus { get; set; }
        public long? intOPDBillCode { get; set; }
        public DateTime dtPickup { get; set; }
        public TimeSpan tmFrom { get; set; }
        public TimeSpan tmTo { get; set; }
        public int intPaymentMethod { get; set; }
        public List<tblOrderDetail> tblOrderDetails { get; set; }

        public string strStatus { get; set; }
        public string statusColor { get; set; }
        public string isVisibleAccepted { get; set; }
        public string isVisibleRejected { get; set; }
        public string txt { get; set; }
        public string msg { get; set; }
    }
}
