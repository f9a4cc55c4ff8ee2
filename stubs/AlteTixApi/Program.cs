// AlteTixApi: the replacement server. It stands in for the hospital's web API (which cannot be had here) and for
// Google's geocoding endpoint (/maps/api/geocode/json). Its data live in memory (Store), seeded from seed.json beside
// the assembly; every answer is computed from the request and the store. SMS and e-mail are not sent: they go to
// Store.Outbox. Run it: dotnet run --project stubs/AlteTixApi -- --urls http://127.0.0.1:5080
// In-process (tests, host): using var api = ApiServer.Start(); then point the app at api.BaseUrl.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace AlteTixApi;

public sealed class ApiServer : IDisposable
{
    readonly WebApplication app;
    public string BaseUrl { get; }
    public Store Store { get; }

    ApiServer(WebApplication app, Store store, string baseUrl) { this.app = app; Store = store; BaseUrl = baseUrl; }

    /// <summary>Starts a server with a fresh store on 127.0.0.1 (port 0: a free port).</summary>
    public static ApiServer Start(int port = 0)
    {
        var (app, store) = Build(Array.Empty<string>(), port, forcePort: true);
        Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new ApiServer(app, store, address.TrimEnd('/'));
    }

    public void Dispose() => Task.Run(async () => { await app.StopAsync(); await app.DisposeAsync(); }).GetAwaiter().GetResult();

    public static JsonSerializerOptions NewJsonOptions()
    {
        var o = new JsonSerializerOptions();
        Configure(o);
        return o;
    }

    static void Configure(JsonSerializerOptions o)
    {
        o.PropertyNamingPolicy = null;
        o.PropertyNameCaseInsensitive = true;
        o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
        o.DefaultIgnoreCondition = JsonIgnoreCondition.Never;
        o.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
    }

    internal static (WebApplication, Store) Build(string[] args, int port, bool forcePort)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (forcePort || string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Services.ConfigureHttpJsonOptions(o => Configure(o.SerializerOptions));
        var app = builder.Build();
        var store = Store.Load();
        Routes.Map(app, store);
        return (app, store);
    }
}

static class Program
{
    static void Main(string[] args)
    {
        var (app, _) = ApiServer.Build(args, 5080, forcePort: false);
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("AlteTixApi listening on " + string.Join(", ", app.Urls)));
        app.Run();
    }
}

static class Routes
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] WeekDays = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

    static IResult Json(object o, int status = 200) => Results.Json(o, statusCode: status);
    static object Msg(string message, string username = null, string password = null) => new { Message = message, username, password };
    static long Id(string s) => long.TryParse(s, NumberStyles.Integer, Inv, out var v) ? v : -1;
    static string Time(TimeSpan t) => t.ToString(@"hh\:mm\:ss", Inv);
    static string Clock(TimeSpan t) => DateTime.Today.Add(t).ToString("hh:mm tt", Inv);
    static string Money(decimal d) => "Rs. " + d.ToString("N2", Inv);
    static string NewPassword() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString(Inv);
    static DateTime Now() { var t = DateTime.Now.Ticks; return new(t - t % TimeSpan.TicksPerSecond); }
    static string OneSpace(string s) => Regex.Replace(s ?? "", @"\s+", " ").Trim();
    static async Task<IFormCollection> Form(HttpContext c) => c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;

    static DateTime? LenientDate(string s)
    {
        foreach (var culture in new[] { CultureInfo.CurrentCulture, Inv, CultureInfo.GetCultureInfo("en-GB") })
            if (DateTime.TryParse(s, culture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        return null;
    }

    static object OrderJson(Order o, bool details = false)
    {
        var d = new Dictionary<string, object>
        {
            ["intOrderId"] = o.intOrderId, ["strOrderCode"] = o.strOrderCode, ["intInvoiceNo"] = o.intInvoiceNo,
            ["intPatientCode"] = o.intPatientCode, ["strMrNo"] = o.strMrNo, ["intAddressId"] = o.intAddressId,
            ["dblProductTotalPrice"] = o.dblProductTotalPrice, ["intShippingPrice"] = o.intShippingPrice, ["dblTotalPrice"] = o.dblTotalPrice,
            ["dtOrderDate"] = o.dtOrderDate, ["intStatus"] = o.intStatus, ["intOPDBillCode"] = o.intOPDBillCode,
            ["dtPickup"] = o.dtPickup, ["tmFrom"] = Time(o.tmFrom), ["tmTo"] = Time(o.tmTo), ["intPaymentMethod"] = o.intPaymentMethod,
        };
        if (details) d["tblOrderDetails"] = o.tblOrderDetails;
        return d;
    }

    /// <summary>
    /// Each result has a fixed location_type of APPROXIMATE, an empty address_components list,
    /// partial_match set to false and no place_id. Google's geocoder fills in the address
    /// components, gives each result a place_id and sets location_type per result.
    /// </summary>
    static object PlaceJson(Place p) => new
    {
        formatted_address = p.FormattedAddress,
        geometry = new { location = new { lat = p.Lat, lng = p.Lng }, location_type = "APPROXIMATE" },
        types = p.Types,
        address_components = Array.Empty<object>(),
        partial_match = false,
    };

    public static void Map(WebApplication app, Store s)
    {
        // Accounts
        app.MapPost("/Token", async (HttpContext c) =>
        {
            var f = await Form(c);
            lock (s.Gate)
            {
                var grant = f["grant_type"].ToString();
                if (grant != "" && grant != "password") return Json(new { error = "unsupported_grant_type" }, 400);
                var p = s.PatientByMrNo(f["username"].ToString());
                if (p == null || p.strPassword != f["password"].ToString())
                    return Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, 400);
                return Json(new
                {
                    access_token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    token_type = "bearer",
                    expires_in = 1209599,
                    displayname = p.strDisplayName,
                    userid = p.intPatientCode.ToString(Inv),
                    mobile = p.strMobileNo,
                    mrno = p.strMrNo,
                    fathername = p.strFatherName,
                    husbandname = p.strHusbandName,
                    dob = p.dtBirth,
                    cnic = p.strNIC,
                    address = p.strAddress,
                    email = p.strEmail,
                });
            }
        });

        app.MapPost("/api/ForgotPasswords", async (HttpContext c) =>
        {
            var f = await Form(c);
            lock (s.Gate)
            {
                var p = s.PatientByMrNo(f["intMrNo"].ToString());
                if (p == null) return Json(Msg("unsuccessful"));
                p.strPassword = NewPassword();
                s.Send("sms", p.strMobileNo, "Password reset",
                    $"Dear {p.strDisplayName}, your AlteTix password has been reset. MR No: {p.strMrNo}. New password: {p.strPassword}");
                return Json(Msg("successful", p.strMrNo));
            }
        });

        app.MapPost("/api/MobileValidation", async (HttpContext c) =>
        {
            var nic = Store.Digits((await Form(c))["strNIC"].ToString());
            lock (s.Gate)
                return Json(new { Message = nic != "" && s.Patients.Any(p => Store.Digits(p.strNIC) == nic) ? "Validation Successfull" : "Validation Unsuccessfull" });
        });

        app.MapPost("/api/GetVerficationCode", async (HttpContext c) =>
        {
            var f = await Form(c);
            var phone = Store.Digits(f["PhoneNo"].ToString());
            var code = f["verification"].ToString();
            if (phone.Length < 10 || code == "") return Json(Msg("unsuccessful"));
            lock (s.Gate) s.Send("sms", phone, "Verification code", $"Your AlteTix verification code is {code}");
            return Json(Msg("successful"));
        });

        app.MapPost("/api/SendVerificationCode", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            var email = b?.Str("email")?.Trim();
            var code = b?.Str("Code");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(code)) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate) s.Send("email", email, "AlteTix verification code", $"Your AlteTix verification code is {code}");
            return Json(Msg("successful"));
        });

        app.MapPost("/api/InsertPatient", async (HttpContext c) =>
        {
            var f = await Form(c);
            string F(string k) => f[k].ToString().Trim();
            int I(string k) => int.TryParse(F(k), NumberStyles.Integer, Inv, out var v) ? v : 0;
            var birth = LenientDate(F("dtBirth"));
            var nic = Store.Digits(F("strNIC"));
            lock (s.Gate)
            {
                if (F("strFirstName") == "" || birth == null || (nic != "" && s.Patients.Any(x => Store.Digits(x.strNIC) == nic)))
                    return Json(Msg("unsuccessful"));
                var lastMr = s.Patients.Select(x => Id(x.strMrNo)).DefaultIfEmpty(200100).Max();
                var p = new Patient
                {
                    intPatientCode = s.Patients.Select(x => x.intPatientCode).DefaultIfEmpty(1000).Max() + 1,
                    strMrNo = (lastMr + 1).ToString(Inv),
                    strPassword = NewPassword(),
                    intTitleCode = I("intTitleCode"),
                    intGenderCode = I("intGenderCode"),
                    strFirstName = F("strFirstName"),
                    strMiddleName = F("strMiddleName"),
                    strLastName = F("strLastName"),
                    strDisplayName = OneSpace(F("strDisplayName") is var d && d != "" ? d : $"{F("strFirstName")} {F("strMiddleName")} {F("strLastName")}"),
                    strFatherName = F("strFatherName"),
                    strHusbandName = F("strHusbandName"),
                    dtBirth = birth.Value.Date,
                    strNIC = F("strNIC"),
                    intMaritalStatusCode = I("intMaritalStatusCode"),
                    strMobileNo = Store.Digits(F("strMobileNo1")),
                    intCityCode = I("inCityCode") is var city && city != 0 ? city : I("intCityCode"),
                    intProvinceCode = I("intProvinceCode"),
                    strEmail = F("strEmail"),
                    strAddress = F("strAddress"),
                    dtmRegistration = Now(),
                };
                s.Patients.Add(p);
                return Json(Msg("successful", p.strMrNo, p.strPassword));
            }
        });

        app.MapPut("/api/UpdatePassword", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            var pw = b?.Str("strPassword");
            lock (s.Gate)
            {
                var p = s.PatientByCode(b?.Long("intPatientCode") ?? -1);
                if (p == null) return Results.NotFound();
                if (string.IsNullOrEmpty(pw)) return Json(Msg("unsuccessful"), 400);
                p.strPassword = pw;
                return Json(Msg("successful", p.strMrNo));
            }
        });

        app.MapPut("/api/UpdatePatientAndroidToken", async (HttpContext c) => { return await SetToken(c, android: true); });
        app.MapPut("/api/UpdatePatientIOSToken", async (HttpContext c) => { return await SetToken(c, android: false); });
        async Task<IResult> SetToken(HttpContext c, bool android)
        {
            var b = await Body.Read(c.Request);
            lock (s.Gate)
            {
                var p = s.PatientByCode(b?.Long("intPatientCode") ?? -1);
                if (p != null && android) p.strAndroidToken = b.Str("strAndroidToken");
                if (p != null && !android) p.strIOSToken = b.Str("strIOSToken");
                return Json(Msg("successful"));
            }
        }

        app.MapPost("/api/SendEmail", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            var subject = string.IsNullOrWhiteSpace(b.Str("subject")) ? "Contact us" : b.Str("subject");
            var body = $"Name: {b.Str("name")}\nE-mail: {b.Str("email")}\nPhone: {b.Str("phoneno")}\n\n{b.Str("message")}";
            lock (s.Gate) s.Send("email", s.HospitalEmail, subject, body, b.Bytes("path"));
            return Json(Msg("successful"));
        });

        // Places
        app.MapGet("/api/GetCities", () => { lock (s.Gate) return Json(s.Cities.ToList()); });
        app.MapGet("/api/GetCityCode/{name}", (string name) =>
        {
            lock (s.Gate)
            {
                var city = s.Cities.FirstOrDefault(x => string.Equals(x.strName, name?.Trim(), StringComparison.OrdinalIgnoreCase))
                        ?? s.Cities.FirstOrDefault(x => string.Equals(x.strDisplayName, name?.Trim(), StringComparison.OrdinalIgnoreCase));
                return city == null ? Results.NotFound() : Json(city);
            }
        });
        app.MapGet("/api/GetSectors", () => { lock (s.Gate) return Json(s.Sectors.ToList()); });

        // Doctors and appointments
        app.MapGet("/api/GetConsultants", () =>
        {
            lock (s.Gate)
                return Json(s.Consultants.Select(x => new { x.intConsultantCode, x.strFullName, x.strQualification, x.strSpecialityName, x.vbrPicutre, x.bolIsAppointmentRequired }).ToList());
        });

        app.MapGet("/api/GetConsultantTimeTable/{id}", (string id) =>
        {
            lock (s.Gate)
            {
                var entries = s.ConsultantByCode(Id(id))?.Timetable ?? new();
                return Json(entries
                    .OrderBy(e => Array.FindIndex(WeekDays, d => d.Equals(e.Day, StringComparison.OrdinalIgnoreCase))).ThenBy(e => e.From)
                    .Select(e => new { strDay = e.Day, NewProperty = $"{Clock(e.From)} - {Clock(e.To)}" }).ToList());
            }
        });

        app.MapGet("/api/GetAppointmentSlots/{date}/{consultant}/{user?}", (string date, string consultant, string user) =>
        {
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var day)) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
                return Json(s.SlotsFor(Id(consultant), day).Select(x => new { x.intPatientAppointmentCode, x.intPatientCode, x.strName, tmAppointmentFrom = Time(x.tmAppointmentFrom) }).ToList());
        });

        app.MapPut("/api/UpdatePatientAppointment", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var slot = s.SlotByCode(b.Long("intPatientAppointmentCode") ?? -1);
                if (slot == null) return Results.NotFound();
                var patientCode = b.Long("intPatientCode");
                if (patientCode is null or 0)
                {
                    slot.intPatientCode = null; slot.strName = null; slot.strMobileNo = null; slot.strDetail = null;
                    slot.bolIsConfirmed = null; slot.dtmAppointed = null; slot.intAppointedByCode = null;
                    slot.dtmCreated = b.Date("dtmCreated") ?? Now();
                    return Json(Msg("successful"));
                }
                if (slot.intPatientCode != null && slot.intPatientCode != patientCode) return Json(Msg("unsuccessful"), 409);
                var p = s.PatientByCode(patientCode.Value);
                slot.intPatientCode = patientCode;
                slot.strName = b.Str("strName") ?? p?.strDisplayName;
                slot.strMobileNo = Store.Digits(b.Str("strMobileNo") ?? p?.strMobileNo);
                slot.strDetail = b.Str("strDetail");
                slot.bolIsConfirmed = b.Bool("bolIsConfirmed");
                slot.dtmAppointed = b.Date("dtmAppointed") ?? Now();
                slot.dtmCreated = b.Date("dtmCreated") ?? Now();
                slot.intAppointedByCode = b.Int("intAppointedByCode");
                return Json(Msg("successful"));
            }
        });

        app.MapGet("/api/GetAppointments/{user}", (string user) =>
        {
            lock (s.Gate)
                return Json(s.Slots.Where(x => x.intPatientCode == Id(user)).OrderBy(x => x.dtAppointment).ThenBy(x => x.tmAppointmentFrom)
                    .Select(x => new { strDisplayName = s.ConsultantByCode(x.intConsultantCode)?.strFullName, dtAppointment = x.dtAppointment, tmAppointmentFrom = Time(x.tmAppointmentFrom), x.strDetail }).ToList());
        });

        // Reports
        app.MapGet("/api/GetReports/{user}", (string user) =>
        {
            lock (s.Gate)
                return Json(s.Reports.Where(r => r.intPatientCode == Id(user)).OrderByDescending(r => r.OrderDate)
                    .Select(r => new { r.intPatientOrderDetailCode, r.intReportTypeCode, r.OrderDate, r.Status, r.Test }).ToList());
        });

        IResult ReportPdf(string detail, string type)
        {
            lock (s.Gate)
            {
                var r = s.Reports.FirstOrDefault(x => x.intPatientOrderDetailCode == Id(detail));
                if (r == null || r.Status != "ReportReady" || (!string.IsNullOrEmpty(type) && Id(type) != (r.intReportTypeCode ?? -1)))
                    return Results.NotFound();
                var p = s.PatientByCode(r.intPatientCode);
                var lines = new List<string>
                {
                    $"Patient: {p?.strDisplayName}", $"MR No: {p?.strMrNo}", $"Test: {r.Test}",
                    $"Date: {r.OrderDate.ToString("dd-MM-yyyy", Inv)}", $"Report No: {r.intPatientOrderDetailCode}", "", "Results:",
                };
                lines.AddRange(r.Results.Select(x => "   " + x));
                return Results.File(Pdf.Page("AlteTix Laboratory Report", lines), "application/pdf");
            }
        }
        app.MapGet("/api/Report/{detail:long}/{type?}", (string detail, string type) => ReportPdf(detail, type));
        app.MapGet("/api/Report/RetrieveFile/{detail}/{type?}", (string detail, string type) => ReportPdf(detail, type));

        app.MapGet("/api/OpdBillReport/{bill}", (string bill) =>
        {
            lock (s.Gate)
            {
                var o = s.Orders.FirstOrDefault(x => x.intOPDBillCode > 0 && x.intOPDBillCode == Id(bill));
                if (o == null) return Results.NotFound();
                var p = s.PatientByCode(o.intPatientCode);
                var lines = new List<string>
                {
                    $"Bill No: {o.intOPDBillCode}", $"Order: {o.strOrderCode}", $"Invoice No: {o.intInvoiceNo}",
                    $"Patient: {p?.strDisplayName}", $"MR No: {o.strMrNo}", $"Date: {o.dtOrderDate.ToString("dd-MM-yyyy", Inv)}", "", "Items:",
                };
                lines.AddRange(o.tblOrderDetails.Select(d => $"   {d.strServiceName} x {d.intQty}   {Money(d.numOPDRate * d.intQty)}"));
                lines.AddRange(new[] { "", $"Sub Total: {Money(o.dblProductTotalPrice)}", $"Shipping: {Money(o.intShippingPrice)}", $"Total: {Money(o.dblTotalPrice)}" });
                return Results.File(Pdf.Page("AlteTix Bill", lines), "application/pdf");
            }
        });

        // Home sample collection
        app.MapPost("/api/InsertRequestOrder", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var code = b.Long("intPatientCode") ?? 0;
                var r = new RequestOrder
                {
                    intRequestOrderId = s.RequestOrders.Count + 1,
                    strRemarks = b.Str("strRemarks"), vbrPrescription = b.Bytes("vbrPrescription"), strAddress = b.Str("strAddress"),
                    intPatientCode = code, strMrNo = b.Str("strMrNo") ?? s.PatientByCode(code)?.strMrNo, intStatus = b.Int("intStatus") ?? 1,
                    intSectorCode = b.Int("intSectorCode") ?? 0, strBlock = b.Str("strBlock"), strStreet = b.Str("strStreet"),
                    dblLongitude = b.Dbl("dblLongitude") ?? 0, dblLatitude = b.Dbl("dblLatitude") ?? 0, dtCreated = Now(),
                };
                s.RequestOrders.Add(r);
                return Json(new { Message = "successful", r.intRequestOrderId });
            }
        });

        // Orders and cart
        app.MapGet("/api/GetServices", () => { lock (s.Gate) return Json(s.Services.ToList()); });

        app.MapGet("/api/GetOrders/{user}/{status}", (string user, string status) =>
        {
            lock (s.Gate)
                return Json(s.Orders.Where(o => o.intPatientCode == Id(user) && (Id(status) <= 0 || o.intStatus == Id(status)))
                    .OrderByDescending(o => o.dtOrderDate).ThenByDescending(o => o.intOrderId).Select(o => OrderJson(o)).ToList());
        });

        app.MapGet("/api/GetOrderDetail/{id}", (string id) =>
        {
            lock (s.Gate)
            {
                var o = s.Orders.FirstOrDefault(x => x.intOrderId == Id(id));
                return o == null ? Results.NotFound() : Json(o.tblOrderDetails.ToList());
            }
        });

        app.MapDelete("/api/DeleteOrderDetail/{id}", (string id) =>
        {
            lock (s.Gate)
            {
                var o = s.Orders.FirstOrDefault(x => x.tblOrderDetails.Any(d => d.intOrderDetailId == Id(id)));
                if (o == null) return Results.NotFound();
                o.tblOrderDetails.RemoveAll(d => d.intOrderDetailId == Id(id));
                o.Recompute();
                return Json(OrderJson(o));
            }
        });

        app.MapPut("/api/OrderStatusChange/{id}", async (string id, HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var o = s.Orders.FirstOrDefault(x => x.intOrderId == Id(id));
                if (o == null) return Results.NotFound();
                var status = b.Int("intStatus") ?? 0;
                if (status is < 0 or > 6) return Json(Msg("unsuccessful"), 400);
                if (status > 0) o.intStatus = status;
                if (b.Date("dtPickup") is DateTime pickup && pickup.Year > 1) o.dtPickup = pickup.Date;
                if (b.Span("tmFrom") is TimeSpan from && from != TimeSpan.Zero) o.tmFrom = from;
                if (b.Span("tmTo") is TimeSpan to && to != TimeSpan.Zero) o.tmTo = to;
                if (b.Int("intPaymentMethod") is int pay && pay > 0) o.intPaymentMethod = pay;
                if (o.intStatus >= 5 && o.intOPDBillCode == 0)
                    o.intOPDBillCode = s.Orders.Select(x => x.intOPDBillCode).DefaultIfEmpty(0).Max() + 1;
                return Json(OrderJson(o));
            }
        });

        app.MapPost("/api/InsertOrder", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var p = s.PatientByCode(b.Long("intPatientCode") ?? -1) ?? s.PatientByMrNo(b.Str("strMrNo"));
                var items = b.Array("tblOrderDetails").ToList();
                if (p == null || items.Count == 0) return Json(Msg("unsuccessful"), 400);
                var id = s.Orders.Select(x => x.intOrderId).DefaultIfEmpty(0).Max() + 1;
                var o = new Order
                {
                    intOrderId = id, strOrderCode = $"ORD-{id:D5}", intInvoiceNo = s.Orders.Select(x => x.intInvoiceNo).DefaultIfEmpty(0).Max() + 1,
                    intPatientCode = p.intPatientCode, strMrNo = p.strMrNo, intAddressId = b.Int("intAddressId") ?? 0,
                    intShippingPrice = b.Int("intShippingPrice") ?? 0, dtOrderDate = Now(), intStatus = 1,
                };
                foreach (var i in items)
                {
                    var svc = s.Services.FirstOrDefault(x => x.intServiceCode == (i.Long("intServiceCode") ?? -1));
                    o.tblOrderDetails.Add(new OrderDetail
                    {
                        intOrderDetailId = s.NewOrderDetailId(), intOrderId = id, intServiceCode = i.Long("intServiceCode") ?? 0,
                        strServiceName = i.Str("strServiceName") ?? svc?.strServiceName, numOPDRate = i.Dec("numOPDRate") ?? svc?.numOPDRate ?? 0,
                        intQty = Math.Max(1, i.Int("intQty") ?? 1),
                    });
                }
                o.Recompute();
                s.Orders.Add(o);
                return Json(OrderJson(o, details: true));
            }
        });

        app.MapGet("/api/GetLastOrder", () =>
        {
            lock (s.Gate)
            {
                var o = s.Orders.OrderByDescending(x => x.intOrderId).FirstOrDefault();
                return o == null ? Results.NotFound() : Json(o.strOrderCode);
            }
        });

        app.MapGet("/api/tblShippingAddresses", () => { lock (s.Gate) return Json(s.ShippingAddresses.ToList()); });
        app.MapGet("/api/tblShippingAddresses/{user}", (string user) =>
        {
            lock (s.Gate) return Json(s.ShippingAddresses.Where(a => a.intUserCode == Id(user)).ToList());
        });
        app.MapPost("/api/tblShippingAddresses", async (HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var a = new ShippingAddress { intId = s.ShippingAddresses.Select(x => x.intId).DefaultIfEmpty(0).Max() + 1, intUserCode = b.Int("intUserCode") ?? 0 };
                Fill(a, b);
                s.ShippingAddresses.Add(a);
                return Results.Created($"/api/tblShippingAddresses/{a.intId}", a);
            }
        });
        app.MapPut("/api/tblShippingAddresses/{id}", async (string id, HttpContext c) =>
        {
            var b = await Body.Read(c.Request);
            if (b == null) return Json(Msg("unsuccessful"), 400);
            lock (s.Gate)
            {
                var a = s.ShippingAddresses.FirstOrDefault(x => x.intId == Id(id));
                if (a == null) return Results.NotFound();
                Fill(a, b);
                return Results.NoContent();
            }
        });
        static void Fill(ShippingAddress a, Body b)
        {
            if (b.Has("strFirstName")) a.strFirstName = b.Str("strFirstName");
            if (b.Has("strLastName")) a.strLastName = b.Str("strLastName");
            if (b.Has("intCityCode")) a.intCityCode = b.Str("intCityCode");
            if (b.Has("strEmail")) a.strEmail = b.Str("strEmail");
            if (b.Has("strMobileNo")) a.strMobileNo = b.Str("strMobileNo");
            if (b.Has("strAddress")) a.strAddress = b.Str("strAddress");
        }

        // Google geocoding
        app.MapGet("/maps/api/geocode/json", (string latlng, string address) =>
        {
            lock (s.Gate)
            {
                // The key query parameter is never read here, whereas Google's geocoding service
                // answers REQUEST_DENIED when no valid API key is supplied.
                if (!string.IsNullOrWhiteSpace(latlng))
                {
                    var parts = latlng.Split(',');
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, Inv, out var lat) || !double.TryParse(parts[1], NumberStyles.Float, Inv, out var lng))
                        return Json(new { results = Array.Empty<object>(), status = "INVALID_REQUEST", error_message = "Invalid request. Invalid 'latlng' parameter." });
                    // Reverse lookup returns only the one stored place nearest by plain
                    // squared-degree distance, while Google's reverse geocoding usually returns
                    // several results, from street address up to country.
                    var near = s.Places.OrderBy(p => (p.Lat - lat) * (p.Lat - lat) + (p.Lng - lng) * (p.Lng - lng)).Take(1).Select(PlaceJson).ToList();
                    return Json(new { results = near, status = near.Count > 0 ? "OK" : "ZERO_RESULTS" });
                }
                if (!string.IsNullOrWhiteSpace(address))
                {
                    var text = address.Trim();
                    // Forward lookup is a case-insensitive substring match on the stored name or
                    // formatted address, unlike Google's geocoder, which interprets free-form
                    // addresses and ranks its matches.
                    var found = s.Places.Where(p => p.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || p.FormattedAddress.Contains(text, StringComparison.OrdinalIgnoreCase)).Select(PlaceJson).ToList();
                    return Json(new { results = found, status = found.Count > 0 ? "OK" : "ZERO_RESULTS" });
                }
                return Json(new { results = Array.Empty<object>(), status = "INVALID_REQUEST", error_message = "Invalid request. Missing the 'address' or 'latlng' parameter." });
            }
        });
    }
}

/// <summary>A JSON request body read leniently: names in any case, numbers as numbers or strings, missing means null.</summary>
sealed class Body
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    readonly JsonObject o;
    Body(JsonObject o) => this.o = o;

    public static async Task<Body> Read(HttpRequest r)
    {
        try { return await JsonNode.ParseAsync(r.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) is JsonObject o ? new Body(o) : null; }
        catch (JsonException) { return null; }
    }

    public bool Has(string name) => o[name] is JsonNode n && n.GetValueKind() != JsonValueKind.Null;
    public string Str(string name) => o[name] switch
    {
        null => null,
        JsonNode n when n.GetValueKind() == JsonValueKind.String => n.GetValue<string>(),
        JsonNode n => n.ToJsonString(),
    };
    public decimal? Dec(string name) => decimal.TryParse(Str(name), NumberStyles.Float, Inv, out var v) ? v : null;
    public double? Dbl(string name) => double.TryParse(Str(name), NumberStyles.Float, Inv, out var v) ? v : null;
    public long? Long(string name) => Dec(name) is decimal d ? (long)d : null;
    public int? Int(string name) => Dec(name) is decimal d ? (int)d : null;
    public bool? Bool(string name) => bool.TryParse(Str(name), out var v) ? v : null;
    public DateTime? Date(string name) => DateTime.TryParse(Str(name), Inv, DateTimeStyles.None, out var v) ? v : null;
    public TimeSpan? Span(string name) => TimeSpan.TryParse(Str(name), Inv, out var v) ? v : null;
    public IEnumerable<Body> Array(string name) => (o[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(x => new Body(x));

    public byte[] Bytes(string name)
    {
        if (o[name] is JsonArray a) return a.Select(x => (byte)x!.GetValue<int>()).ToArray();
        try { return Str(name) is string s && s != "" ? Convert.FromBase64String(s) : null; }
        catch (FormatException) { return null; }
    }
}
