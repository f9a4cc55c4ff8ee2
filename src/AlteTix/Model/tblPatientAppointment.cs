/*
 * Appointment record: codes, name, mobile number, details and company code. The confirmation,
 * appointment time, creation time and appointing user's code are nullable, so any of them may be
 * absent.
 */
using System;

namespace AlteTix.Model
{
    public class tblPatientAppointment
    {
        public long intPatientAppointmentCode { get; set; }
        public long? intPatientCode { get; set; }
        public string strName { get; set; }
        public string strMobileNo { get; set; }
        public string strDetail { get; set; }
        public bool? bolIsConfirmed { get; set; }
        public DateTime? dtmAppointed { get; set; }
        public DateTime? dtmCreated { get; set; }
        public int intCompanyCode { get; set; }
        public int? intAppointedByCode { get; set; }
    }
}
