// Stands in for the backend web service: the lists, look-ups and saves of the site and tank set-up pages (SitesAPI.aspx,
// GetSiteAPI.aspx, GetTankAPI.aspx, MultipleAPIs.aspx), computed from and written to the Store. A save refused is a 400.
using System.Globalization;
using System.Xml.Linq;

namespace RendaNix.Server;

static class SetupApi
{
    /// <summary>A number as the pages send it; empty counts as 0.</summary>
    static bool Num(string s, out double d) => double.TryParse(string.IsNullOrEmpty(s) ? "0" : s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
    static string Text(double d) => d.ToString(CultureInfo.InvariantCulture);
    static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
    /// <summary>A latitude or longitude within its limit; empty is none.</summary>
    static bool Position(string s, double limit, out double? v)
    {
        v = null;
        if (string.IsNullOrEmpty(s)) return true;
        if (!Num(s, out double x) || Math.Abs(x) > limit) return false;
        v = x;
        return true;
    }
    /// <summary>The tank is read by the transmitter of its transmittal ID (if known) and by no other.</summary>
    static void Connect(Store s, Tank t)
    {
        foreach (var x in s.Transmitters) x.Tanks.Remove(t.TankID);
        s.Transmitters.Find(x => Same(x.TransmittalID, t.TransmittalID))?.Tanks.Add(t.TankID);
    }
    static bool SerialTaken(Store s, string serial, Site except) => s.Sites.Any(x => x != except && x.SerialNumber != "" && Same(x.SerialNumber, serial));

    /// <summary>The sites of the user's client as NewDataSet/Sites rows "NNNN Name"; none for wrong credentials.</summary>
    [Api("SitesAPI.aspx")]
    static object Sites(Req r) => new XElement("NewDataSet", r.S.Login(r["username"], r["password"]) is { } u
        ? r.S.Sites.Where(s => s.ClientID == u.ClientID).OrderBy(s => s.SiteID).Select(s => new XElement("Sites", new XElement("Column1", s.SiteID[^4..] + " " + s.Name)))
        : null);

    /// <summary>The client's 4-digit site numbers, in order (the last is the highest).</summary>
    [Api("GetSiteAPI.aspx", "WithoutSiteName")]
    static object SiteNumbers(Req r) => r.S.Sites.Where(s => s.ClientID.ToString() == r["ClientID"]).OrderBy(s => s.SiteID).Select(s => new { SiteID = s.SiteID[^4..] }).ToList();

    /// <summary>A site's tanks as "NN Name", in order (the last is the highest).</summary>
    [Api("GetTankAPI.aspx")]
    static object SiteTanks(Req r) => r.S.Tanks.Where(t => t.SiteID == r["SiteID"]).OrderBy(t => t.TankID).Select(t => new { TankID = t.Number + " " + t.Name }).ToList();

    [Api("MultipleAPIs.aspx", "GetSiteSerialNumber")]
    static object SiteSerials(Req r) => r.S.Sites.Where(s => s.SerialNumber != "").Select(s => new { s.SerialNumber, ClientID = s.ClientID.ToString(), s.SiteID }).ToList();

    /// <summary>A new site: the client's, a 4-digit number not taken, a name and a serial number no other site has.</summary>
    [Api("MultipleAPIs.aspx", "AddNewSite")]
    static object AddSite(Req r)
    {
        string client = r["ClientID"] ?? "", id = r["SiteID"] ?? "";
        if (!r.S.Clients.Any(c => c.ClientID.ToString() == client) || id.Length != client.Length + 4 || !id.StartsWith(client)
            || !id[^4..].All(char.IsAsciiDigit) || id.EndsWith("0000") || r.S.Site(id) != null || string.IsNullOrWhiteSpace(r["Name"])
            || string.IsNullOrWhiteSpace(r["SerialNumber"]) || SerialTaken(r.S, r["SerialNumber"], null)
            || !int.TryParse(r["CommunicationMode"], out int mode) || !int.TryParse(r["EquipmentType"], out int equipment)
            || !Num(r["Latitude"], out double lat) || !Num(r["Longitude"], out double lon)) return 400;
        r.S.Sites.Add(new Site
        {
            SiteID = id, ClientID = int.Parse(client), Name = r["Name"].Trim(), City = r["City"], State = r["State"], Latitude = lat, Longitude = lon,
            SerialNumber = r["SerialNumber"].Trim().ToUpperInvariant(), TransmittalID = r["TransmittalID"] ?? "", CommunicationModeID = mode,
            EquipmentTypeID = equipment, Note = r["Message"] == "None" ? null : r["Message"], AddedBy = r["UserID"],
        });
        return "OK";
    }

    /// <summary>A site's editable details; no position (0, 0) comes as null.</summary>
    [Api("MultipleAPIs.aspx", "GetSiteInfoToEdit")]
    static object SiteToEdit(Req r) => r.S.Site(r["SiteID"]) is { } s ? new[] { new
    {
        s.Name, s.Active, s.CustomerSiteID, s.CellPhoneNumber, s.SerialNumber, s.CommunicationModeID, s.EquipmentTypeID,
        sLatitude = s.Latitude == 0 && s.Longitude == 0 ? null : Text(s.Latitude), sLongitude = s.Latitude == 0 && s.Longitude == 0 ? null : Text(s.Longitude),
    } } : Array.Empty<object>();

    [Api("MultipleAPIs.aspx", "SaveEditSiteChange")]
    static object SaveSite(Req r)
    {
        var s = r.S.Site(r["SiteID"]);
        if (s == null || string.IsNullOrWhiteSpace(r["Name"]) || !bool.TryParse(r["Active"], out bool active) || SerialTaken(r.S, r["SerialNumber"], s)
            || !int.TryParse(r["CommunicationModeID"], out int mode) || !int.TryParse(r["EquipmentTypeID"], out int equipment)
            || !Position(r["sLatitude"], 90, out double? lat) || !Position(r["sLongitude"], 180, out double? lon)) return 400;
        (s.Name, s.Active, s.CustomerSiteID, s.CellPhoneNumber, s.SerialNumber) = (r["Name"].Trim(), active, r["CustomerSiteID"] ?? "", r["CellPhoneNumber"] ?? "", (r["SerialNumber"] ?? "").Trim().ToUpperInvariant());
        (s.CommunicationModeID, s.EquipmentTypeID, s.Latitude, s.Longitude) = (mode, equipment, lat ?? 0, lon ?? 0);
        return "OK";
    }

    [Api("MultipleAPIs.aspx", "GetTankBatteryType")]
    static object BatteryTypes(Req r) => r.S.BatteryTypes;

    /// <summary>A sensor's factory calibration factors, by its serial number; none for a sensor not known.</summary>
    [Api("MultipleAPIs.aspx", "FindCalibrationFactors")]
    static object Factors(Req r) => r.S.Sensors.Where(x => Same(x.SerialNumber, r["SerialNumber"])).Select(x => new { x.Co, x.Cm, x.Rm }).ToList();

    /// <summary>The transmittal ID of a 5A device, by its serial number (without the "5A").</summary>
    [Api("MultipleAPIs.aspx", "GetTankSerialNumber")]
    static object Transmittal(Req r) => r.S.Devices5A.Where(x => Same(x.SerialNumber5A, r["SerialNumber5A"])).Select(x => new { x.TransmittalID }).ToList();

    /// <summary>A new tank at a site of the client: a 2-digit number not taken there, a name, a transmittal, a known geometry and
    /// battery, numeric dimensions, a calibration that holds. It is given to the users who see the site's tanks and to the site's maker.</summary>
    [Api("MultipleAPIs.aspx", "AddNewTank")]
    static object AddTank(Req r)
    {
        var site = r.S.Site(r["SiteID"]);
        string number = r["TankID"] ?? "", id = site?.SiteID + number;
        var d = new[] { "Height", "Diameter", "TopDiameter", "BottomDiameter", "ConeHeight", "Length", "MaximumConeGallons", "Width", "ZeroCount", "CurrentCount", "CurrentInch" }
            .Select(n => Num(r[n], out double v) && v >= 0 ? v : double.NaN).ToArray();
        var t = new Tank { TankID = id, SiteID = site?.SiteID, Name = r["TankName"]?.Trim(), ProductName = r["ProductName"]?.Trim(), TransmittalID = r["TransmittalID"], SensorSerialNumber = r["SensorSerialNumber"] };
        if (site == null || site.ClientID.ToString() != r["ClientID"] || number.Length != 2 || !number.All(char.IsAsciiDigit) || number == "00"
            || r.S.Tanks.Any(x => x.TankID == id) || string.IsNullOrWhiteSpace(t.Name) || string.IsNullOrWhiteSpace(t.TransmittalID)
            || !int.TryParse(r["TankTypeID"], out int type) || type is < 0 or > 10 or 8 || d.Any(double.IsNaN)
            || !int.TryParse(r["BatteryID"], out int battery) || !r.S.BatteryTypes.Any(b => b.BatteryID == battery)
            || !int.TryParse(r["C_Scale"], out int scale) || !int.TryParse(r["C_SensorType"], out int sensor) || !t.Calibrate(d[8], d[9], d[10])) return 400;
        (t.BatteryID, t.Scale, t.SensorType) = (battery, scale, sensor);
        t.SetGeometry(type, d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7]);
        r.S.Tanks.Add(t);
        Connect(r.S, t);
        foreach (var u in r.S.Users.Where(u => u.Tanks.Any(x => x.StartsWith(site.SiteID)) || Same(u.UserName, site.AddedBy)))
            u.Tanks.Add(id);
        return "OK";
    }

    [Api("MultipleAPIs.aspx", "GetTankInfoToEdit")]
    static object TankToEdit(Req r) => r.S.Tanks.Find(t => t.TankID == r["TankID"]) is { } t ? new[] { new
    {
        TankName = t.Name, t.Active, TransmittalID = r.S.Transmitters.Find(x => x.Tanks.Contains(t.TankID))?.TransmittalID ?? t.TransmittalID, t.CustomerTankID, t.ContactName, t.ConeGallons, t.BatteryID,
        C_Bconstant = t.ZeroCount, C_Mconstant = t.SpanCount, C_MInchLevel = t.SpanInches, C_Status = t.CalibrationStatus, t.GpsLat, t.GpsLong,
    } } : Array.Empty<object>();

    /// <summary>A tank's changes; refused for a missing name, a battery not known, a calibration that does not hold or a position not numeric.</summary>
    [Api("MultipleAPIs.aspx", "SaveEditTankChange")]
    static object SaveTank(Req r)
    {
        var t = r.S.Tanks.Find(x => x.TankID == r["TankID"]);
        if (t == null || string.IsNullOrWhiteSpace(r["TankName"]) || !bool.TryParse(r["Active"], out bool active) || !bool.TryParse(r["ConeGallons"], out bool cone)
            || !int.TryParse(r["BatteryID"], out int battery) || battery != 0 && !r.S.BatteryTypes.Any(b => b.BatteryID == battery)
            || !Num(r["C_Bconstant"], out double zero) || !Num(r["C_Mconstant"], out double span) || !Num(r["C_MInchLevel"], out double inches)
            || !Position(r["GpsLat"], 90, out double? lat) || !Position(r["GpsLong"], 180, out double? lon) || !t.Calibrate(zero, span, inches)) return 400;
        (t.Name, t.Active, t.TransmittalID, t.CustomerTankID, t.ContactName, t.ConeGallons, t.BatteryID, t.GpsLat, t.GpsLong) =
            (r["TankName"].Trim(), active, r["TransmittalID"], r["CustomerTankID"] ?? "", r["ContactName"] ?? "", cone, battery, lat, lon);
        Connect(r.S, t);
        return "OK";
    }
}
