// Stands in for the backend web service: one tank's details (TanksApi.aspx with TankID), a search's products and
// filtered tanks (TanksApi.aspx RequestType=ProductList / FilteredTanks), a tank's zone limits (MultipleAPIs.aspx
// GetTankZoneStatus / SaveTankZoneStatus) and the positions of a client's tanks (GetTankGPS), computed from the Store.
using System.Globalization;
using System.Xml.Linq;
using static RendaNix.Server.LoginApi;

namespace RendaNix.Server;

public partial class Site
{
    public string Address1 { get; set; }
    public string Address2 { get; set; }
}

public partial class Tank
{
    /// <summary>The tank's own position if it has one, else its site's; "0" for none.</summary>
    public (string Lat, string Long) Position(Site site) =>
        (F(GpsLat ?? site?.Latitude ?? 0), F(GpsLong ?? site?.Longitude ?? 0));
    static string F(double d) => d.ToString(CultureInfo.InvariantCulture);
}

static class SearchApi
{
    /// <summary>One of the user's tanks as NewDataSet/SelectedTank, with the battery and signal of its transmitter; an empty data set for a tank the user may not see.</summary>
    internal static object TankDetails(Req r)
    {
        if (r.S.Login(r["Username"], r["Password"]) is not { } u) return "";
        var t = r.S.TanksOf(u).FirstOrDefault(x => x.TankID == r["TankID"]);
        if (t == null) return new XElement("NewDataSet");
        var site = r.S.Site(t.SiteID);
        var d = r.S.TransmitterOf(t);
        var readings = t.Readings.OrderByDescending(x => x.Time).ToList();
        var last = readings.FirstOrDefault();
        double gallons = last == null ? 0 : t.Volume(last.Inches);
        string since = (readings.LastOrDefault()?.Time ?? DateTime.Today).ToString("s");
        return new XElement("NewDataSet", new XElement("SelectedTank", E("TankID", t.TankID), E("ClientID", site?.ClientID),
            E("SiteID", t.SiteID), E("Active", t.Active), E("TankTypeID", t.TankTypeID), E("TankNumber", t.Number), E("TankName", t.Name),
            E("TankInstallDate", since), E("LastInch", last?.Inches ?? 0), E("LastDate", last?.Time.ToString("s") ?? since),
            E("GallonVolume", Math.Round(gallons)), E("GallonUllege", Math.Round(Math.Max(0, t.MaxFillGallons - gallons))),
            E("BatteryID", t.BatteryID), E("BatteryVoltage", d?.BatteryVoltage), E("AuxVoltage", d?.AuxVoltage), E("BatteryStatus", d?.BatteryStatus),
            E("SignalStrength", d?.SignalStrength), E("SensorID", t.SensorSerialNumber), E("CustomerReportTime", last?.Time.ToString("s") ?? since),
            E("ReadingDifference", readings.Count > 1 ? last.Inches - readings[1].Inches : 0), E("Name", site?.Name),
            E("SiteNumber", t.SiteID[^4..]), E("ZoneStatus", t.Zone(gallons)), E("ProductName", t.ProductName), E("TankTypeName", t.Shape),
            E("Units", t.Units), E("Percent", t.CapacityGallons > 0 ? Math.Round(100 * gallons / t.CapacityGallons) : 0),
            E("AvailableStorage", Math.Round(Math.Max(0, t.CapacityGallons - gallons))), E("Capacity", t.CapacityGallons),
            E("BatteryLow", d?.BatteryLow), E("BatteryCritical", d?.BatteryCritical)));
    }

    /// <summary>The products of the user's tanks, each once; an empty body for wrong credentials.</summary>
    [Api("TanksApi.aspx", "ProductList")]
    static object Products(Req r) => r.S.Login(r["Username"], r["Password"]) is { } u
        ? new XElement("NewDataSet", r.S.TanksOf(u).Select(t => t.ProductName).Distinct().Order().Select(p => new XElement("ProductList", E("ProductName", p))))
        : "";

    /// <summary>The user's tanks of one product (none: all), in any of the zones asked for (none: all), and, with
    /// FilteredDate, only those without a reading in that many days; 400 for a day count that is not a whole number.</summary>
    [Api("TanksApi.aspx", "FilteredTanks")]
    static object Filtered(Req r)
    {
        if (r.S.Login(r["Username"], r["Password"]) is not { } u) return "";
        var zones = r["Zone"]?.Split(',');
        int days = 0;
        if (r["FilteredDate"] != null && !int.TryParse(r["FilteredDate"], out days)) return 400;
        return new XElement("NewDataSet", r.S.TanksOf(u).Where(t => r["ProductName"] == null || t.ProductName == r["ProductName"]).Select(t =>
        {
            var last = t.Latest;
            double gallons = last == null ? 0 : t.Volume(last.Inches);
            return (t, last, gallons, zone: t.Zone(gallons));
        }).Where(x => (zones == null || zones.Contains(x.zone, StringComparer.OrdinalIgnoreCase))
            && (r["FilteredDate"] == null || x.last == null || x.last.Time < DateTime.Now.AddDays(-days))).Select(x =>
        {
            var site = r.S.Site(x.t.SiteID);
            var (lat, lon) = x.t.Position(site);
            return new XElement("FilteredTanks", E("TankID", x.t.TankID), E("SiteID", x.t.SiteID), E("LastInch", x.last?.Inches ?? 0),
                E("GallonVolume", Math.Round(x.gallons)), E("GPSLat", lat), E("GPSLong", lon), E("ZoneStatus", x.zone),
                E("Address1", site?.Address1), E("Address2", site?.Address2), E("City", site?.City), E("State", site?.State),
                E("ProductName", x.t.ProductName), E("LastDate", x.last?.Time.ToString("s")));
        }));
    }

    [Api("MultipleAPIs.aspx", "GetTankZoneStatus")]
    static object ZoneStatus(Req r) => r.S.Tanks.Where(t => t.TankID == r["TankID"]).Select(t => new
    {
        t.MaxFillGallons, t.FullGallons, t.LowGallons, t.CriticalGallons, MinCapacityGallons = t.HeelGallons
    }).ToList();

    /// <summary>Sets a tank's zone limits; 400 unless they are numbers rising from heel to critical, low, full and max fill.</summary>
    [Api("MultipleAPIs.aspx", "SaveTankZoneStatus")]
    static object SaveZoneStatus(Req r)
    {
        var t = r.S.Tanks.Find(x => x.TankID == r["TankID"]);
        if (t == null) return null;
        var v = new[] { "Heel", "Critical", "Low", "Full", "MaxFill" }
            .Select(n => double.TryParse(r[n], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d >= 0 ? d : double.NaN).ToArray();
        if (v.Any(double.IsNaN) || v.Zip(v.Skip(1)).Any(p => p.First > p.Second)) return 400;
        (t.HeelGallons, t.CriticalGallons, t.LowGallons, t.FullGallons, t.MaxFillGallons) = (v[0], v[1], v[2], v[3], v[4]);
        return "OK";
    }

    /// <summary>Every tank of the client with its position (GpsLat "0" for none).</summary>
    [Api("MultipleAPIs.aspx", "GetTankGPS")]
    static object TankGps(Req r) => r.S.Tanks.Select(t => (t, site: r.S.Site(t.SiteID)))
        .Where(x => x.site?.ClientID.ToString() == r["ClientID"]).OrderBy(x => x.t.TankID)
        .Select(x => new { x.t.TankID, GpsLat = x.t.Position(x.site).Lat, GpsLong = x.t.Position(x.site).Long }).ToList();
}
