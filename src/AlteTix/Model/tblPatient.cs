/*
 * Patient record: patient code, password, company code, registration date, title, gender and
 * marital status codes, and names including father's and husband's. It also holds birth date,
 * national ID number, mobile number, city and province codes, email and address. All are plain
 * properties; nothing here validates or formats them.
 */
using System;

namespace AlteTix.Model
{
    public class tblPatient
    {
        public long intPatientCode { get; set; }
        public string strPassword { get; set; }
        public int intCompanyCode { get; set; }
        public DateTime dtmRegistration { get; set; }
        public int intTitleCode { get; set; }
        public int intGenderCode { get; set; }
        public string strFirstName { get; set; }
        public string strMiddleName { get; set; }
        public string strLastName { get; set; }
        public string strDisplayName { get; set; }
        public string strFatherName { get; set; }
        public string strHusbandName { get; set; }
        public DateTime dtBirth { get; set; }
        public string strNIC { get; set; }
        public int intMaritalStatusCode { get; set; }
        public string strMobileNo1 { get; set; }
        public int intCityCode { get; set; }
        public int intProvinceCode { get; set; }
        public string strEmail { get; set; }
        public string strAddress { get; set; }
    }
}
