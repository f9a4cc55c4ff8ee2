using System.Text.Json;
using System.Text.Json.Serialization;

namespace AlteTixApi;

// The in-memory data of the replacement server. Names follow the hospital API's own (the app's model classes).
public class Patient
{
    public long intPatientCode { get; set; }
    public string strMrNo { get; set; }
    public string strPassword { get; set; }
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
    /// <summary>Digits only, e.g. "3111234567".</summary>
    public string strMobileNo { get; set; }
    public int intCityCode { get; set; }
    public int intProvinceCode { get; set; }
    public string strEmail { get; set; }
    public string strAddress { get; set; }
    public DateTime dtmRegistration { get; set; }
    public string strAndroidToken { get; set; }
    public string strIOSToken { get; set; }
}

public class City
{
    public int intCityCode { get; set; }
    public string strName { get; set; }
    public string strDisplayName { get; set; }
    public int intProvinceCode { get; set; }
}

public class Sector
{
    public int intSectorCode { get; set; }
    public string strName { get; set; }
}

public class TimetableEntry
{
    public string Day { get; set; }
    public TimeSpan From { get; set; }
    public TimeSpan To { get; set; }
    public int SlotMinutes { get; set; } = 30;
}

public class Consultant
{
    public long intConsultantCode { get; set; }
    public string strFullName { get; set; }
    public string strQualification { get; set; }
    public string strSpecialityName { get; set; }
    public byte[] vbrPicutre { get; set; }
    public bool bolIsAppointmentRequired { get; set; }
    public List<TimetableEntry> Timetable { get; set; } = new();
}

public class Slot
{
    public long intPatientAppointmentCode { get; set; }
    public long intConsultantCode { get; set; }
    public DateTime dtAppointment { get; set; }
    public TimeSpan tmAppointmentFrom { get; set; }
    public long? intPatientCode { get; set; }
    public string strName { get; set; }
    public string strMobileNo { get; set; }
    public string strDetail { get; set; }
    public bool? bolIsConfirmed { get; set; }
    public DateTime? dtmAppointed { get; set; }
    public DateTime? dtmCreated { get; set; }
    public int? intAppointedByCode { get; set; }
}

public class LabReport
{
    public long intPatientOrderDetailCode { get; set; }
    public long intPatientCode { get; set; }
    public int? intReportTypeCode { get; set; }
    public DateTime OrderDate { get; set; }
    public string Status { get; set; }
    public string Test { get; set; }
    public List<string> Results { get; set; } = new();
}

public class Service
{
    public long intServiceCode { get; set; }
    public string strServiceName { get; set; }
    public decimal numOPDRate { get; set; }
}

public class OrderDetail
{
    public long intOrderDetailId { get; set; }
    public int intOrderId { get; set; }
    public long intServiceCode { get; set; }
    public string strServiceName { get; set; }
    public decimal numOPDRate { get; set; }
    public int intQty { get; set; } = 1;
}

public class Order
{
    public int intOrderId { get; set; }
    public string strOrderCode { get; set; }
    public int intInvoiceNo { get; set; }
    public long intPatientCode { get; set; }
    public string strMrNo { get; set; }
    public int intAddressId { get; set; }
    public decimal dblProductTotalPrice { get; set; }
    public int intShippingPrice { get; set; }
    public decimal dblTotalPrice { get; set; }
    public DateTime dtOrderDate { get; set; }
    /// <summary>1 Pending, 2 Accepted, 3 Rejected, 4 In-Process, 5 Sample Collected, 6 Completed.</summary>
    public int intStatus { get; set; }
    public long intOPDBillCode { get; set; }
    public DateTime dtPickup { get; set; }
    public TimeSpan tmFrom { get; set; }
    public TimeSpan tmTo { get; set; }
    public int intPaymentMethod { get; set; }
    public List<OrderDetail> tblOrderDetails { get; set; } = new();

    public void Recompute()
    {
        dblProductTotalPrice = tblOrderDetails.Sum(d => d.numOPDRate * d.intQty);
        dblTotalPrice = dblProductTotalPrice + intShippingPrice;
    }
}

public class ShippingAddress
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

public class RequestOrder
{
    public int intRequestOrderId { get; set; }
    public string strRemarks { get; set; }
    public byte[] vbrPrescription { get; set; }
    public string strAddress { get; set; }
    public long intPatientCode { get; set; }
    public string strMrNo { get; set; }
    public int intStatus { get; set; }
    public int intSectorCode { get; set; }
    public string strBlock { get; set; }
    public string strStreet { get; set; }
    public double dblLongitude { get; set; }
    public double dblLatitude { get; set; }
    public DateTime dtCreated { get; set; }
}

public class Place
{
    public string Name { get; set; }
    public string FormattedAddress { get; set; }
    public double Lat { get; set; }
    public double Lng { get; set; }
    public List<string> Types { get; set; } = new();
}

public class OutboxMessage
{
    /// <summary>"sms" or "email".</summary>
    public string Kind { get; set; }
    /// <summary>Phone digits for an SMS, the address for an e-mail.</summary>
    public string To { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public byte[] Attachment { get; set; }
    public DateTime Time { get; set; }
    public override string ToString() => $"{Kind} to {To}: {Subject} {Body}";
}

public class Store
{
    public string HospitalEmail { get; set; }
    public List<Patient> Patients { get; set; } = new();
    public List<City> Cities { get; set; } = new();
    public List<Sector> Sectors { get; set; } = new();
    public List<Consultant> Consultants { get; set; } = new();
    public List<LabReport> Reports { get; set; } = new();
    public List<Service> Services { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<ShippingAddress> ShippingAddresses { get; set; } = new();
    public List<Place> Places { get; set; } = new();
    [JsonIgnore] public List<Slot> Slots { get; } = new();
    [JsonIgnore] public List<RequestOrder> RequestOrders { get; } = new();
    [JsonIgnore] public List<OutboxMessage> Outbox { get; } = new();
    readonly HashSet<(long, DateTime)> slotDays = new();
    long nextSlotId = 5001, lastOrderDetailId;

    /// <summary>Held by the server while it reads or changes the store.</summary>
    [JsonIgnore] public object Gate { get; } = new();

    public static Store Load(string path = null)
    {
        path ??= Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location)!, "seed.json");
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), ApiServer.NewJsonOptions());
        foreach (var o in store.Orders)
        {
            foreach (var d in o.tblOrderDetails) d.intOrderId = o.intOrderId;
            o.Recompute();
        }
        store.lastOrderDetailId = store.Orders.SelectMany(o => o.tblOrderDetails).Select(d => d.intOrderDetailId).DefaultIfEmpty(0).Max();
        return store;
    }

    public static string Digits(string s) => new((s ?? "").Where(char.IsAsciiDigit).ToArray());

    public long NewOrderDetailId() => ++lastOrderDetailId;

    public Patient PatientByCode(long code) => Patients.FirstOrDefault(p => p.intPatientCode == code);
    public Patient PatientByMrNo(string mrno) => Patients.FirstOrDefault(p => string.Equals(p.strMrNo, mrno?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Consultant ConsultantByCode(long code) => Consultants.FirstOrDefault(c => c.intConsultantCode == code);
    public Slot SlotByCode(long code) => Slots.FirstOrDefault(s => s.intPatientAppointmentCode == code);

    public void Send(string kind, string to, string subject, string body, byte[] attachment = null) =>
        Outbox.Add(new OutboxMessage { Kind = kind, To = kind == "sms" ? Digits(to) : to, Subject = subject, Body = body, Attachment = attachment, Time = DateTime.Now });

    public IEnumerable<OutboxMessage> SmsTo(string phone) => Outbox.Where(m => m.Kind == "sms" && m.To == Digits(phone));
    public IEnumerable<OutboxMessage> MailTo(string address) => Outbox.Where(m => m.Kind == "email" && string.Equals(m.To, address, StringComparison.OrdinalIgnoreCase));

    /// <summary>The slots of a consultant on a date, made from the timetable the first time the day is asked for.</summary>
    public List<Slot> SlotsFor(long consultantCode, DateTime date)
    {
        date = date.Date;
        var c = ConsultantByCode(consultantCode);
        if (c == null || !c.bolIsAppointmentRequired) return new();
        if (slotDays.Add((consultantCode, date)))
        {
            foreach (var e in c.Timetable.Where(e => string.Equals(e.Day, date.DayOfWeek.ToString(), StringComparison.OrdinalIgnoreCase)))
                for (var t = e.From; t + TimeSpan.FromMinutes(e.SlotMinutes) <= e.To; t += TimeSpan.FromMinutes(Math.Max(5, e.SlotMinutes)))
                    Slots.Add(new Slot { intPatientAppointmentCode = nextSlotId++, intConsultantCode = consultantCode, dtAppointment = date, tmAppointmentFrom = t });
        }
        return Slots.Where(s => s.intConsultantCode == consultantCode && s.dtAppointment == date).OrderBy(s => s.tmAppointmentFrom).ToList();
    }
}
