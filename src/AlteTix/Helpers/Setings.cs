/*
 * Typed wrapper over the CrossSettings key-value store. Each public property reads and writes one
 * persisted entry whose key is the property's own name, so values outlive the page that set them
 * and every page using this class sees them. Unset string entries read as empty and unset int
 * entries as zero. ApiUrl and MapsUrl are the bases that pages append request paths to, and Count
 * is the cart counter that ServiceList raises and Payment resets.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AlteTix.Helpers
{
    public static class Setings
    {
        /// <summary>
        /// Resolved on every access; nothing is cached here, so each read goes to the store.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Unset keys yield defaultValue, which is the empty string unless a property passes its
        /// own.
        /// </summary>
        private static string Get(string key, string defaultValue = "")
        {
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }

        /// <summary>
        /// Assigning null removes the entry instead of storing it, so the next read falls back to
        /// the getter's default. For example, ApiUrl = null makes ApiUrl return its built-in
        /// default again.
        /// </summary>
        private static void Set(string key, string value)
        {
            if (value == null)
                AppSettings.Remove(key);
            else
                AppSettings.AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Unset int entries read as 0.
        /// </summary>
        private static int GetInt(string key)
        {
            return AppSettings.GetValueOrDefault(key, 0);
        }

        private static void SetInt(string key, int value)
        {
            AppSettings.AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Keys come from nameof, so renaming a property changes its key and values saved earlier
        /// are no longer found. The literal default here applies only while no value is stored.
        /// </summary>
        public static string ApiUrl { get => Get(nameof(ApiUrl), "http://203.0.113.10:2024"); set => Set(nameof(ApiUrl), value); }
        public static string MapsUrl { get => Get(nameof(MapsUrl), "https://maps.googleapis.com"); set => Set(nameof(MapsUrl), value); }

        public static string AccessToken { get => Get(nameof(AccessToken)); set => Set(nameof(AccessToken), value); }
        public static string DisplayName { get => Get(nameof(DisplayName)); set => Set(nameof(DisplayName), value); }
        /// <summary>
        /// Payment converts this to a long for the order, so it must hold digits by then.
        /// </summary>
        public static string userid { get => Get(nameof(userid)); set => Set(nameof(userid), value); }
        public static string Mobile { get => Get(nameof(Mobile)); set => Set(nameof(Mobile), value); }
        public static string mrno { get => Get(nameof(mrno)); set => Set(nameof(mrno), value); }
        public static string fathername { get => Get(nameof(fathername)); set => Set(nameof(fathername), value); }
        public static string husbandname { get => Get(nameof(husbandname)); set => Set(nameof(husbandname), value); }
        public static string dob { get => Get(nameof(dob)); set => Set(nameof(dob), value); }
        public static string cnic { get => Get(nameof(cnic)); set => Set(nameof(cnic), value); }
        public static string address { get => Get(nameof(address)); set => Set(nameof(address), value); }
        public static string email { get => Get(nameof(email)); set => Set(nameof(email), value); }
        public static string AndroidToken { get => Get(nameof(AndroidToken)); set => Set(nameof(AndroidToken), value); }
        public static string IOSToken { get => Get(nameof(IOSToken)); set => Set(nameof(IOSToken), value); }
        public static string Username { get => Get(nameof(Username)); set => Set(nameof(Username), value); }
        public static string Password { get => Get(nameof(Password)); set => Set(nameof(Password), value); }
        public static string consultantcode { get => Get(nameof(consultantcode)); set => Set(nameof(consultantcode), value); }
        public static string AppointmentCode { get => Get(nameof(AppointmentCode)); set => Set(nameof(AppointmentCode), value); }
        public static string intPatientOrderDetailCode { get => Get(nameof(intPatientOrderDetailCode)); set => Set(nameof(intPatientOrderDetailCode), value); }
        public static string intReportTypeCode { get => Get(nameof(intReportTypeCode)); set => Set(nameof(intReportTypeCode), value); }
        public static string intOpdBillCode { get => Get(nameof(intOpdBillCode)); set => Set(nameof(intOpdBillCode), value); }
        public static string Longitude { get => Get(nameof(Longitude)); set => Set(nameof(Longitude), value); }
        public static string Latitude { get => Get(nameof(Latitude)); set => Set(nameof(Latitude), value); }
        public static string firstname { get => Get(nameof(firstname)); set => Set(nameof(firstname), value); }
        public static string contact { get => Get(nameof(contact)); set => Set(nameof(contact), value); }

        public static int RandomNumber { get => GetInt(nameof(RandomNumber)); set => SetInt(nameof(RandomNumber), value); }
        /// <summary>
        /// Raised by one for each service added in ServiceList, and set to 0 after Payment's order
        /// succeeds.
        /// </summary>
        public static int Count { get => GetInt(nameof(Count)); set => SetInt(nameof(Count), value); }
        public static int addressId { get => GetInt(nameof(addressId)); set => SetInt(nameof(addressId), value); }
        public static int citycode { get => GetInt(nameof(citycode)); set => SetInt(nameof(citycode), value); }
        public static int provincecode { get => GetInt(nameof(provincecode)); set => SetInt(nameof(provincecode), value); }
    }
}
