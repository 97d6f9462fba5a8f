// Stands in for the backend web service: a tank's readings over a date range (TankHistoryApi.aspx), its readings for a
// plot and the battery and signal of a site's transmitters (MultipleAPIs.aspx), computed from the Store.
using System.Globalization;
using System.Xml.Linq;

namespace RendaNix.Server;

static class TankApi
{
    /// <summary>Inches reported by a sensor that failed to read; the history shows it as is, the plot leaves it out.</summary>
    const double ErrorMarker = 33536;

    /// <summary>The readings of a tank the user may see, from the start day to the end day inclusive (M-D-YYYY);
    /// an empty body for wrong credentials.</summary>
    [Api("TankHistoryApi.aspx")]
    static object History(Req r)
    {
        var u = r.S.Login(r["Username"], r["Password"]);
        if (u == null) return "";
        string[] f = { "M-d-yyyy" };
        if (!DateTime.TryParseExact(r["StartingDateTime"], f, CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
            || !DateTime.TryParseExact(r["EndingDateTime"], f, CultureInfo.InvariantCulture, DateTimeStyles.None, out var to)) return 400;
        var t = r.S.TanksOf(u).FirstOrDefault(x => x.TankID == r["TankID"]);
        return new XElement("NewDataSet", t?.Readings.Where(x => x.Time >= from && x.Time < to.AddDays(1)).OrderBy(x => x.Time).Select(x =>
            new XElement("TankHistory", new XElement("TankID", t.TankID), new XElement("ServerTime", x.Time.ToString("s")),
                new XElement("InchLevel", x.Inches.ToString("0.0", CultureInfo.InvariantCulture)),
                new XElement("Amount", (x.Inches == ErrorMarker ? ErrorMarker : Math.Round(t.Volume(x.Inches))).ToString("0.0", CultureInfo.InvariantCulture)))));
    }

    /// <summary>A tank's readings in time order: when, and the gallons held.</summary>
    [Api("MultipleAPIs.aspx", "Plot")]
    static object Plot(Req r) => r.S.Tanks.Find(t => t.TankID == r["tankid"]) is { } t
        ? t.Readings.Where(x => x.Inches != ErrorMarker).OrderBy(x => x.Time)
            .Select(x => new { FieldTime = x.Time.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture), Amount = Math.Round(t.Volume(x.Inches)) }).ToList()
        : Array.Empty<object>();

    /// <summary>A row for each tank of the site with a transmitter (listing the tank, or named by it): the transmitter's battery
    /// and signal, and when the tank last reported.</summary>
    [Api("MultipleAPIs.aspx", "SiteHealth")]
    static object SiteHealth(Req r) => r.S.Tanks.Where(t => t.SiteID == r["siteid"]).OrderBy(t => t.TankID)
        .Select(t => (t, d: r.S.TransmitterOf(t))).Where(x => x.d != null).Select(x => new
        {
            x.d.TransmittalID, TankIDLast2 = x.t.Number, x.d.BatteryType, x.d.BatteryStatus, x.d.BatteryVoltage, x.d.AuxVoltage, x.d.SignalStrength,
            LastDate = x.t.Latest?.Time.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) ?? "",
        }).ToList();
}
