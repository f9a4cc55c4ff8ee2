/*
 * Patient order row: detail code, optional report type code, order date, status and test name,
 * plus enabled, visible and colour values carried as strings for display.
 */
using System;

namespace AlteTix.Model
{
    public class procPatientOrderForMobileAPI_Result
    {
        public long intPatientOrderDetailCode { get; set; }
        public int? intReportTypeCode { get; set; }
        public DateTime OrderDate { get; set; }
        public string Status { get; set; }
        public string Test { get; set; }
        public string enabled { get; set; }
        public string Visible { get; set; }
        public string color { get; set; }
    }
}
