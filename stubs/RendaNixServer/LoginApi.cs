// Stands in for the backend web service: sign-in (TanksApi.aspx), a user's task numbers and permissions
// (MultipleAPIs.aspx) and the four-step password reset (LoginAPI.aspx), computed from the Store.
using System.Xml.Linq;

namespace RendaNix.Server;

static class LoginApi
{
    internal static XElement E(string name, object value) => value == null ? null : new XElement(name, value);

    /// <summary>The user's tanks as NewDataSet/Tanks rows (with TankID: that tank, SearchApi); an empty body for wrong credentials or a disabled account.
    /// This is the sign-in, so it sets the user's last log-on.</summary>
    [Api("TanksApi.aspx")]
    static object Tanks(Req r)
    {
        if (r["TankID"] != null) return SearchApi.TankDetails(r);
        if (r.S.Login(r["Username"], r["Password"]) is not { } u) return "";
        u.LastLogOn = DateTime.Now;
        return new XElement("NewDataSet", r.S.TanksOf(u).Select(TankRow));
    }

    /// <summary>A tank with no reading yet has today as its last date, as in its details: the home grid reads a date from every row.</summary>
    static XElement TankRow(Tank t)
    {
        var last = t.Latest;
        double gallons = last == null ? 0 : t.Volume(last.Inches);
        return new XElement("Tanks", E("TankID", t.TankID), E("TankNumber", t.Number), E("Name", t.Name), E("SiteID", t.SiteID),
            E("ProductName", t.ProductName), E("LastInch", last?.Inches ?? 0), E("GallonVolume", Math.Round(gallons)), E("Units", t.Units),
            E("LastDate", (last?.Time ?? DateTime.Today).ToString("s")), E("ZoneStatus", t.Zone(gallons)));
    }

    /// <summary>The user's task numbers, highest first (so a remote-contactor role 5000-5003 comes first).</summary>
    [Api("MultipleAPIs.aspx", "RCGetTaskNumber")]
    static object TaskNumbers(Req r) => TaskRows(r.User, descending: true);

    /// <summary>The user's permission codes; the name comes wrapped in single quotes.</summary>
    [Api("MultipleAPIs.aspx", "LDGetUserPermissions")]
    static object Permissions(Req r) => TaskRows(r.S.User(r["username"]?.Trim('\'')), descending: false);

    static object TaskRows(User u, bool descending) => (u?.Permissions ?? new())
        .OrderBy(n => descending ? -n : n).Select(n => new { TaskNumber = n }).ToList();

    internal static XElement UserInfo(User u, string responseCode, bool withPassword = false) => new("NewDataSet", new XElement("Contact",
        E("UserName", u?.UserName), withPassword ? E("Password", u?.Password) : null, E("ContactName", u?.ContactName),
        E("ContactCellPhoneNumber", u?.ContactCellPhoneNumber), E("ContactEMail", u?.ContactEMail), E("UserRoll", u?.UserRoll),
        E("ResponseCode", responseCode)));

    /// <summary>Reset step 1: the user's mail address and phone number to choose from.</summary>
    [Api("LoginAPI.aspx", "20")]
    static object ResetLookup(Req r) => UserInfo(r.User is { Active: true } u ? u : null, "20");

    /// <summary>Reset step 2 by mail: a new PIN is "mailed" (written to the server's log).</summary>
    [Api("LoginAPI.aspx", "21")]
    static object SendPinByMail(Req r) => r.User is { Active: true, ContactEMail.Length: > 0 } u
        ? SendPin(r, u, $"mail to {u.ContactEMail}") : null;

    /// <summary>Reset step 2 by text: a new PIN is "texted" through the chosen carrier's mail-to-text gateway.</summary>
    [Api("LoginAPI.aspx", "22")]
    static object SendPinByText(Req r)
    {
        var c = r.S.Carriers.Find(x => string.Equals(x.Name, r["Provider"], StringComparison.OrdinalIgnoreCase));
        return c != null && r.User is { Active: true, ContactCellPhoneNumber.Length: > 0 } u
            ? SendPin(r, u, $"text to {new string(u.ContactCellPhoneNumber.Where(char.IsDigit).ToArray())}@{c.Gateway}") : null;
    }

    static object SendPin(Req r, User u, string to)
    {
        u.Pin = Random.Shared.Next(100000, 1000000).ToString();
        u.PinVerified = false;
        r.Log($"[{to}] RendaNix password reset for {u.UserName}: your PIN is {u.Pin}");
        return UserInfo(u, r["RequestCode"]);
    }

    /// <summary>Reset step 3: the PIN; "29" when it is the one last sent, "20" otherwise.</summary>
    [Api("LoginAPI.aspx", "28")]
    static object CheckPin(Req r)
    {
        var u = r.User;
        bool ok = u?.Pin != null && r["Password"] == u.Pin;
        if (ok) u.PinVerified = true;
        return UserInfo(u, ok ? "29" : "20");
    }

    /// <summary>Reset step 4: the new password; "31" done, "30" breaks the rule (6 characters or more, letters and digits), "20" no PIN entered.</summary>
    [Api("LoginAPI.aspx", "30")]
    static object SetPassword(Req r)
    {
        var u = r.User;
        string p = r["Password"] ?? "";
        if (u is not { PinVerified: true }) return UserInfo(u, "20");
        if (p.Length < 6 || !p.Any(char.IsLetter) || !p.Any(char.IsDigit)) return UserInfo(u, "30");
        (u.Password, u.Pin, u.PinVerified) = (p, null, false);
        return UserInfo(u, "31");
    }

    /// <summary>The phone carriers a PIN can be texted through.</summary>
    [Api("LoginAPI.aspx", "32")]
    static object Carriers(Req r) => new XElement("NewDataSet", r.S.Carriers.Select(c => new XElement("ProviderList", E("Provider", c.Name))));
}
