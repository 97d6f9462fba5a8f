// Stands in for the backend web service's remote-contactor answers (MultipleAPIs.aspx): the manager's users, clients
// and serial numbers, the device grid and history, a device's details, notes and auto-send schedules, and a new
// recipient, computed from and written to the Store. A save refused is a 400, an unknown record a 404.
using System.Globalization;

namespace RendaNix.Server;

static class ContactorApi
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>A date and time as the pages show it: timeformat "24", else AM/PM.</summary>
    internal static string Time(DateTime t, string format) => t.ToString(format == "24" ? "MM/dd/yyyy HH:mm:ss" : "MM/dd/yyyy hh:mm:ss tt", Inv);
    static bool Yes(string s) => bool.TryParse(s, out bool b) && b;
    static string Volts(ContactorReport r) => r?.BatteryVoltage.ToString("0.00", Inv) ?? "";

    // ---- the manager: users, clients, serial numbers ----

    [Api("MultipleAPIs.aspx", "RCGetManageUserList")]
    static object Users(Req r) => r.S.Users.Where(u => u.ClientID.ToString() == r["ClientID"]).OrderBy(u => u.UserName)
        .Select(u => new { SiteID = u.UserName, TankID = u.RCRole > 0 ? User.RCRoles[u.RCRole - 5000] : u.UserRoll }).ToList();

    [Api("MultipleAPIs.aspx", "RCGetUserInfo")]
    static object UserInfo(Req r)
    {
        r.S.NumberContacts();
        return r.S.User(r["UserName"]) is { } u
            ? new[] { new { u.ContactID, u.ContactName, u.UserName, UserPassword = u.Password, ContactEmail = u.ContactEMail, u.ContactCellPhoneNumber, TaskNumber = u.RCRole, u.Active } }
            : Array.Empty<object>();
    }

    [Api("MultipleAPIs.aspx", "RCSaveUserInfoEdit")]
    static object SaveUser(Req r)
    {
        var u = r.S.UserByContact(r["ContactID"]);
        if (u == null) return 404;
        if (!int.TryParse(r["UserRoll"], out int role) || role is < 5000 or > 5003 || string.IsNullOrEmpty(r["Password"]) || !bool.TryParse(r["Active"], out bool active)) return 400;
        (u.ContactName, u.Password, u.ContactEMail, u.ContactCellPhoneNumber, u.Active) = (r["ContactName"], r["Password"], r["ContactEmail"], r["PhoneNumber"], active);
        u.Permissions.RemoveAll(p => p is >= 5000 and <= 5003);
        u.Permissions.Add(role);
        return "";
    }

    [Api("MultipleAPIs.aspx", "RCDeleteUser")]
    static object DeleteUser(Req r) => r.S.UserByContact(r["ContactID"]) is { } u && r.S.Users.Remove(u) ? "" : 404;

    /// <summary>A user of a client, in one of the roles the manager offers (Basic User, Installer, Admin).</summary>
    [Api("MultipleAPIs.aspx", "RCAddNewUser")]
    static object AddUser(Req r)
    {
        string name = r["UserName"];
        int role = Array.IndexOf(User.RCRoles, r["UserRoll"]);
        if (string.IsNullOrWhiteSpace(name) || name.Contains(' ') || r.S.User(name) != null || role is < 0 or > 2 || string.IsNullOrEmpty(r["Password"])
            || r.S.Clients.Find(c => c.ClientID.ToString() == r["ClientID"]) is not { } client) return 400;
        r.S.NumberContacts();
        r.S.Users.Add(new User
        {
            UserName = name, Password = r["Password"], ContactName = r["ContactName"], ContactEMail = r["Email"], ContactCellPhoneNumber = r["PhoneNumber"],
            UserRoll = r["UserRoll"], ClientID = client.ClientID, Permissions = new() { 100, 105, 5000 + role }, ContactID = r.S.Users.Max(u => u.ContactID) + 1,
        });
        return "";
    }

    /// <summary>The highest client ID in use (the page offers the next one).</summary>
    [Api("MultipleAPIs.aspx", "RCGetTheNextClientIDForNewClientAdd")]
    static object LastClientID(Req r) => new[] { new { ClientID = r.S.Clients.Max(c => c.ClientID) } };

    [Api("MultipleAPIs.aspx", "RCSaveNewClient")]
    static object AddClient(Req r)
    {
        if (!int.TryParse(r["ClientID"], out int id) || id is < 1000 or > 9999 || r.S.Clients.Any(c => c.ClientID == id) || string.IsNullOrWhiteSpace(r["ClientName"])) return 400;
        r.S.Clients.Add(new Client { ClientID = id, Name = r["ClientName"], ResellerID = int.TryParse(r["ResellerID"], out int rs) ? rs : null });
        return "";
    }

    /// <summary>A reseller's clients as "NNNN Name".</summary>
    [Api("MultipleAPIs.aspx", "RCGetClientListToView")]
    static object Clients(Req r) => r.S.Clients.Where(c => c.ResellerID?.ToString() == r["ResellerID"]).OrderBy(c => c.ClientID)
        .Select(c => new { SiteName = c.ClientID + " " + c.Name }).ToList();

    /// <summary>The serial numbers a client holds that no device has yet.</summary>
    [Api("MultipleAPIs.aspx", "RCGetSerialNumberList")]
    static object FreeSerials(Req r) => r.S.RCSerials.Where(s => s.ClientID.ToString() == r["ClientID"] && !r.S.SerialInUse(s.SerialNumber))
        .Select(s => new { s.SerialNumber }).ToList();

    [Api("MultipleAPIs.aspx", "RCGetListofAssignedSN")]
    static object Serials(Req r) => r.S.RCSerials.Where(s => s.ClientID.ToString() == r["ClientID"]).Select(s => new { s.SerialNumber }).ToList();

    /// <summary>A free serial number goes to another client.</summary>
    [Api("MultipleAPIs.aspx", "RCSaveTransferSerialNumberToDatabase")]
    static object Transfer(Req r)
    {
        var s = r.S.RCSerials.Find(x => x.SerialNumber == r["SerialNumber"]);
        if (s == null || r.S.SerialInUse(s.SerialNumber) || !r.S.Clients.Any(c => c.ClientID.ToString() == r["ClientID"])) return 400;
        s.ClientID = int.Parse(r["ClientID"]);
        return "";
    }

    /// <summary>A reseller's serial numbers: all, and those handed on or in a device.</summary>
    [Api("MultipleAPIs.aspx", "RCGetSNCounts")]
    static object SerialCounts(Req r)
    {
        var mine = r.S.RCSerials.Where(s => s.ResellerID.ToString() == r["ClientID"]).ToList();
        return new[] { new { totalsn = mine.Count, totalusedsn = mine.Count(s => s.ClientID != s.ResellerID || r.S.SerialInUse(s.SerialNumber)) } };
    }

    // ---- recipients (phone carriers and their gateways: UsersApi) ----

    /// <summary>A recipient of a client: text (number and carrier's gateway), email (the address twice) or voice (EmailDomain NoDomain).</summary>
    [Api("MultipleAPIs.aspx", "RCSaveNewActionDestination")]
    static object AddDestination(Req r)
    {
        string type = r["actionType"] ?? "textemail", number = r["PhoneNumber"] ?? "", domain = r["EmailDomain"] ?? "";
        string address = type == "textemail" ? new string(number.Where(char.IsDigit).ToArray()) + "@" + domain.TrimStart('@') : number;
        if (!int.TryParse(r["ClientID"], out int client) || string.IsNullOrWhiteSpace(r["DisplayName"]) || number == ""
            || type == "textemail" && domain.Trim('@') == "" || type is not ("textemail" or "email" or "voice")) return 400;
        r.S.RCDestinations.Add(new RCDestination
        {
            ActionEmailID = Store.NextID(r.S.RCDestinations.Select(d => d.ActionEmailID)), ClientID = client, DisplayName = r["DisplayName"], Address = address, ActionType = type,
        });
        return "";
    }

    // ---- the device grids and history ----

    /// <summary>A row an input of the client's devices; ClientID may come in single quotes. Enabled: "true" for an
    /// active device's enabled input. Times are shown in the device's zone.</summary>
    [Api("MultipleAPIs.aspx", "RemoteContactorHomePage")]
    static object Grid(Req r) => r.S.Contactors.Select(c => (c, site: r.S.Site(c.SiteID))).Where(x => x.site?.ClientID.ToString() == r["ClientID"]?.Trim('\''))
        .OrderBy(x => x.c.SiteID).SelectMany(x => x.c.Inputs.Select(i =>
        {
            var (c, site) = x;
            var last = c.Latest;
            bool on = c.Active && i.Enabled;
            return new
            {
                site.Name, c.SiteID, SiteIDLast4 = c.SiteID[^4..], TankID = c.SiteID + i.InputIdentifier, TankIDLast2 = i.InputIdentifier, c.SerialNumber,
                i.AlarmName, ZoneStatus = i.Answer(last), LastDate = last == null ? "" : Time(c.Local(last.Time), r["TimeFormat"]),
                ControllerBatteryVoltage = Volts(last), MinimumControllerBatteryVoltage = Volts(c.Reports.MinBy(p => p.BatteryVoltage)),
                BatteryStatus = last?.BatteryStatus ?? "", RowColor = !on ? "#808080" : last?.BatteryStatus == "Low" ? "#FF0000" : "#000000",
                Enabled = on ? "true" : "false",
            };
        })).ToList();

    /// <summary>A device's reports (SiteID) or one input's (TankID), newest first.</summary>
    [Api("MultipleAPIs.aspx", "RemoteContactorHistoryPage")]
    static object History(Req r)
    {
        var c = r.S.Contactor(r["SiteID"]);
        if (c == null) return Array.Empty<object>();
        var input = c.SiteID == r["SiteID"] ? null : c.Input(r["SiteID"]);
        return c.Reports.OrderByDescending(p => p.Time).Select(p => new
        {
            DateTime = Time(c.Local(p.Time), r["timeformat"]),
            Status = input?.Answer(p) ?? string.Join(", ", c.Inputs.Select(i => i.AlarmName + " " + i.Answer(p))),
            BatteryVoltage = Volts(p), p.BatteryStatus,
        }).ToList();
    }

    // ---- a device ----

    [Api("MultipleAPIs.aspx", "RCGetDeviceInfoToEdit")]
    static object Device(Req r) => r.S.Contactor(r["SiteID"]) is { } c && r.S.Site(c.SiteID) is { } s
        ? new[] { new { c.SerialNumber, s.Name, c.Active, sLatitude = s.Latitude.ToString(Inv), sLongitude = s.Longitude.ToString(Inv), s.City, s.State, c.TimeZone } }
        : Array.Empty<object>();

    [Api("MultipleAPIs.aspx", "RCGetAlertStatus")]
    static object InputsOf(Req r) => (r.S.Contactor(r["SiteID"])?.Inputs ?? new()).Select(i => new { i.InputIdentifier, i.Enabled }).ToList();

    static bool Place(Req r, string lat, string lon, out double la, out double lo) =>
        double.TryParse(string.IsNullOrEmpty(r[lat]) ? "0" : r[lat], NumberStyles.Float, Inv, out la) & double.TryParse(string.IsNullOrEmpty(r[lon]) ? "0" : r[lon], NumberStyles.Float, Inv, out lo)
        && Math.Abs(la) <= 90 && Math.Abs(lo) <= 180;

    /// <summary>Saves a device's details; the serial number must be its own or a free one of its client.</summary>
    [Api("MultipleAPIs.aspx", "RCSaveEditDevice")]
    static object SaveDevice(Req r)
    {
        if (r.S.Contactor(r["SiteID"]) is not { } c || r.S.Site(c.SiteID) is not { } s) return 404;
        string serial = r["SerialNumber"];
        if (!Contactor.Zone(r["TimeZone"], out decimal zone) || !bool.TryParse(r["Active"], out bool active) || string.IsNullOrWhiteSpace(r["Name"])
            || !Place(r, "sLatitude", "sLongitude", out double la, out double lo)
            || serial != c.SerialNumber && (r.S.SerialInUse(serial) || !r.S.RCSerials.Any(x => x.SerialNumber == serial && x.ClientID == s.ClientID))) return 400;
        (c.TimeZone, c.Active, c.SerialNumber, s.Name, s.City, s.State, s.Latitude, s.Longitude) = (zone, active, serial, r["Name"], r["City"], r["State"], la, lo);
        return "";
    }

    /// <summary>AC detection is the alarm on input 01.</summary>
    [Api("MultipleAPIs.aspx", "RCSaveAlertStatusFromEdit")]
    static object SaveACDetection(Req r)
    {
        if (r.S.Contactor(r["SiteID"])?.Input("01") is not { } i || !bool.TryParse(r["ACDetection"], out bool on)) return 400;
        i.Enabled = on;
        return "";
    }

    [Api("MultipleAPIs.aspx", "RCDeleteDevice")]
    static object DeleteDevice(Req r)
    {
        if (r.S.Contactor(r["SiteID"]) is not { } c) return 404;
        r.S.Contactors.Remove(c);
        r.S.Sites.RemoveAll(s => s.SiteID == c.SiteID && !r.S.Tanks.Any(t => t.SiteID == s.SiteID));
        r.S.ContactorNotes.RemoveAll(n => n.SiteID == c.SiteID);
        r.S.AutoSends.RemoveAll(a => a.SiteID == c.SiteID);
        return "";
    }

    /// <summary>A new device of a client: a site numbered by its 4-digit device ID, a free serial number of the client,
    /// input 01 (AC detection) and 02; a time zone as picker text or hours from Central (Central if none).</summary>
    [Api("MultipleAPIs.aspx", "RCAddNewDevice")]
    static object AddDevice(Req r)
    {
        var client = r.S.Clients.Find(c => c.ClientID.ToString() == r["ClientID"]);
        string id = r["DeviceID"] ?? "", serial = r["SerialNumber"], siteID = client?.ClientID + id;
        decimal zone = 0;
        if (client == null || id.Length != 4 || !id.All(char.IsDigit) || id == "0000" || r.S.Site(siteID) != null || string.IsNullOrWhiteSpace(r["Location"])
            || r.S.SerialInUse(serial) || !r.S.RCSerials.Any(s => s.SerialNumber == serial && s.ClientID == client.ClientID)
            || r["timezone"] != null && !Contactor.Zone(r["timezone"], out zone) || !Place(r, "GPSLat", "GPSLong", out double la, out double lo)) return 400;
        r.S.Sites.Add(new Site { SiteID = siteID, ClientID = client.ClientID, Name = r["Location"], City = r["City"], State = r["State"], Latitude = la, Longitude = lo });
        int alarm = r.S.Contactors.SelectMany(c => c.Inputs).Select(i => i.AlarmID).DefaultIfEmpty(9000).Max() + 1;
        r.S.Contactors.Add(new Contactor
        {
            SiteID = siteID, SerialNumber = serial, TimeZone = zone, Inputs = new()
            {
                new() { InputIdentifier = "01", AlarmID = alarm, AlarmName = "AC power on?", Enabled = Yes(r["ACDetection"]) },
                new() { InputIdentifier = "02", AlarmID = alarm + 1, AlarmName = "Contact closed?" },
            },
        });
        if (r["AddANote"] is { Length: > 0 } note && note != "No Note") AddNote(r.S, siteID, note, r.User?.UserName ?? "");
        return "";
    }

    // ---- notes ----

    static void AddNote(Store s, string siteID, string note, string author) => s.ContactorNotes.Add(new ContactorNote
    { GenericID = Store.NextID(s.ContactorNotes.Select(n => n.GenericID)), SiteID = siteID, Note = note, Author = author, Created = DateTime.Now });

    [Api("MultipleAPIs.aspx", "RCGetNotes")]
    static object Notes(Req r) => r.S.ContactorNotes.Where(n => n.SiteID == r["SiteID"]).OrderByDescending(n => n.GenericID)
        .Select(n => new { GenericID = n.GenericID.ToString(), n.Note, n.Author, DateTimeCreated = n.Created.ToString("MM/dd/yyyy hh:mm tt", Inv) }).ToList();

    [Api("MultipleAPIs.aspx", "RCAddNewNote")]
    static object AddNote(Req r)
    {
        if (r.S.Contactor(r["DeviceID"]) is not { } c || c.SiteID != r["DeviceID"]) return 404;
        if (string.IsNullOrWhiteSpace(r["Note"])) return 400;
        AddNote(r.S, c.SiteID, r["Note"], r["UserName"]);
        return "";
    }

    // ---- auto-send schedules ----

    static object Row(AutoSend a) => new
    {
        a.SiteCommID, a.SiteID, a.Hour, a.Minutes, EmgCall = a.WestOfUtc, a.Enabled, OperationInfo = a.Days, IntervalGroup = a.Index,
    };

    [Api("MultipleAPIs.aspx", "RCGetAutoSend")]
    static object AutoSends(Req r) => r.S.AutoSends.Where(a => a.SiteID == r["SiteID"]).OrderBy(a => a.Index).Select(Row).ToList();

    [Api("MultipleAPIs.aspx", "RCGetAutoSendForEditPage")]
    static object AutoSend(Req r) => r.S.AutoSends.Where(a => a.SiteCommID.ToString() == r["SiteCommID"]).Select(Row).ToList();

    /// <summary>Adds a schedule (at autosendindex, else the first free of 0 and 1) and writes it to the device.</summary>
    [Api("MultipleAPIs.aspx", "RCWriteAutoSendFileToNUC17")]
    static object AddAutoSend(Req r)
    {
        var mine = r.S.AutoSends.Where(a => a.SiteID == r["SiteID"]).ToList();
        int index = int.TryParse(r["autosendindex"], out int i) ? i : new[] { 0, 1 }.FirstOrDefault(n => mine.All(a => a.Index != n), -1);
        if (r.S.Contactor(r["SiteID"]) == null || index is < 0 or > 1 || mine.Any(a => a.Index == index)) return 400;
        var a = new AutoSend { SiteCommID = Store.NextID(r.S.AutoSends.Select(x => x.SiteCommID)), SiteID = r["SiteID"], Index = index };
        if (!SetAutoSend(r, a)) return 400;
        r.S.AutoSends.Add(a);
        return "";
    }

    [Api("MultipleAPIs.aspx", "RCEditAutoSend")]
    static object EditAutoSend(Req r) => r.S.AutoSends.Find(a => a.SiteID == r["SiteID"] && a.Index.ToString() == r["autosendindex"]) is { } a
        ? SetAutoSend(r, a) ? "" : 400 : 404;

    /// <summary>Time HH:mm, days as 7 letters S M T W T F S (upper case: on; at least one), status True/False, a zone with its hours west of UTC.</summary>
    static bool SetAutoSend(Req r, AutoSend a)
    {
        string days = r["DateofWeek"] ?? "";
        var zone = Contactor.Zones.FirstOrDefault(z => z.Name.StartsWith(r["TimeZone"] + " (") && z.WestOfUtc.ToString() == r["timeoffset"]);
        if (!TimeSpan.TryParseExact(r["timeString"], @"hh\:mm", Inv, out var t) || days.Length != 7 || !days.Select(char.ToUpper).SequenceEqual("SMTWTFS")
            || !days.Any(char.IsUpper) || !bool.TryParse(r["Status"], out bool on) || zone.Name == null) return false;
        (a.Hour, a.Minutes, a.Days, a.Enabled, a.TimeZone, a.WestOfUtc) = (t.Hours, t.Minutes, days, on, r["TimeZone"], zone.WestOfUtc);
        r.Log($"[autosend] device {a.SiteID} schedule {a.Index}: {(on ? a.Utc() : "off")}");
        return true;
    }
}
