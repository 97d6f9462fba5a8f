// Stands in for the backend web service: the user's client id (GetClientIDAPI.aspx), the home grid's rows and a site
// ping (MultipleAPIs.aspx), computed from the Store.
namespace RendaNix.Server;

static class HomeApi
{
    [Api("GetClientIDAPI.aspx")]
    static object ClientID(Req r) => r.User is { } u ? new[] { new { u.ClientID } } : Array.Empty<object>();

    /// <summary>A row a tank of the client that the user may see: figures from its latest reading, last date in timeformat 24 or AMPM.</summary>
    [Api("MultipleAPIs.aspx", "RendaNixHomePage")]
    static object HomePage(Req r)
    {
        var u = r.User;
        if (u == null) return Array.Empty<object>();
        return r.S.TanksOf(u).Select(t => (t, site: r.S.Site(t.SiteID))).Where(x => x.site?.ClientID.ToString() == r["clientid"]).Select(x =>
        {
            var (t, site) = x;
            var last = t.Latest;
            double gallons = last == null ? 0 : t.Volume(last.Inches);
            string zone = t.Zone(gallons);
            return new
            {
                Site = site.SiteID[^4..] + " " + site.Name, site.SiteID, t.TankID, TankIDLast2 = t.Number, t.ProductName, t.Units,
                LastInch = last?.Inches ?? 0, GallonVolume = Math.Round(gallons), GallonUllege = Math.Round(Math.Max(0, t.MaxFillGallons - gallons)),
                MaxCapacityGallons = Math.Round(t.CapacityGallons), Percentage = t.CapacityGallons > 0 ? Math.Round(100 * gallons / t.CapacityGallons) : 0,
                ZoneStatusFiltered = zone, RowColor = zone switch { "Critical" => "#FF0000", "Low" => "#FFA500", "High" => "#0000FF", _ => "#008000" },
                LastDate = last == null ? "" : ContactorApi.Time(last.Time, r["timeformat"]),
                PingEnabled = site.PingRequested == null,
            };
        }).ToList();
    }

    /// <summary>Asks a site's device to report now; refused (404) for a site without a tank the user may see.</summary>
    [Api("MultipleAPIs.aspx", "SaveSitePingFile")]
    static object Ping(Req r)
    {
        var u = r.User;
        var site = r.S.Site(r["siteid"]);
        if (u == null || site == null || !r.S.TanksOf(u).Any(t => t.SiteID == site.SiteID)) return null;
        site.PingRequested = DateTime.Now;
        r.Log($"[ping] site {site.SiteID} ({site.Name}) asked to report now, by {u.UserName}");
        return "OK";
    }
}
