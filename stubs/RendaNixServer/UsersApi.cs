// Stands in for the backend web service: a client's users, listed, edited, added and deleted (MultipleAPIs.aspx and
// the older LoginAPI.aspx codes), their permission codes, tank access wildcards (Get/Save/DeleteTWCardAPI.aspx) and
// site-ping preference, and what the user pages choose from (phone carriers, names taken), computed from the Store.
using System.Globalization;
using System.Xml.Linq;
using static RendaNix.Server.LoginApi;

namespace RendaNix.Server;

static class UsersApi
{
    /// <summary>The client's users, by user name, first or last name.</summary>
    [Api("MultipleAPIs.aspx", "GetListOfUsers")]
    static object ListOfUsers(Req r)
    {
        Func<User, string> key = r["sort"]?.ToLowerInvariant() switch { "firstname" => u => u.FirstName, "lastname" => u => u.LastName, _ => u => u.UserName };
        return r.S.UsersOf(int.TryParse(r["clientid"], out int id) ? id : -1).OrderBy(key, StringComparer.OrdinalIgnoreCase)
            .ThenBy(u => u.UserName, StringComparer.OrdinalIgnoreCase).Select(u => new
            {
                u.UserName, u.Active, u.FirstName, u.LastName,
                LastLogOnDate = u.LastLogOn?.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture) ?? "",
            }).ToList();
    }

    /// <summary>A user's first and last name and active flag ("True"/"False"); 400 for an empty name or another flag.</summary>
    [Api("MultipleAPIs.aspx", "EditUserInfo")]
    static object EditUserInfo(Req r)
    {
        if (r.User is not { } u) return null;
        if (!bool.TryParse(r["active"], out bool active) || string.IsNullOrWhiteSpace(r["firstname"]) || string.IsNullOrWhiteSpace(r["lastname"])) return 400;
        u.SetName(r["firstname"], r["lastname"]);
        u.Active = active;
        return "";
    }

    /// <summary>The phone carriers beyond the four the pages list themselves.</summary>
    [Api("MultipleAPIs.aspx", "RCGetPhoneCarriers")]
    static object PhoneCarriers(Req r) => r.S.Carriers.Where(c => c.Name is not ("AT&T" or "Sprint" or "T-Mobile" or "Verizon"))
        .Select(c => new { SiteID = c.Name }).ToList();

    /// <summary>A carrier's mail-to-text gateway.</summary>
    [Api("MultipleAPIs.aspx", "RCGateawayAddress")]
    static object Gateway(Req r) => r.S.Carriers.Where(c => string.Equals(c.Name, r["Provider"], StringComparison.OrdinalIgnoreCase))
        .Select(c => new { SiteID = c.Gateway }).ToList();

    /// <summary>Every user name taken.</summary>
    [Api("MultipleAPIs.aspx", "RCUserNameListForAvailabilityCheck")]
    static object UserNames(Req r) => r.S.Users.Select(u => new { u.UserName }).ToList();

    /// <summary>A new user of a client; 409 when the name is taken or holds a space, 400 for an unknown client or no password.</summary>
    [Api("MultipleAPIs.aspx", "LDAddNewUser")]
    static object AddUser(Req r)
    {
        if (!int.TryParse(r["ClientID"], out int id) || !r.S.Clients.Exists(c => c.ClientID == id) || string.IsNullOrEmpty(r["Password"])) return 400;
        var u = new User
        {
            UserName = r["UserName"], Password = r["Password"], ContactEMail = r["Email"], ContactCellPhoneNumber = r["PhoneNumber"],
            UserRoll = r["UserRoll"], ClientID = id, CellGateway = r["CellCarrier"],
        };
        u.SetName(r["Firstname"], r["Lastname"]);
        return r.S.AddUser(u) ? "" : 409;
    }

    /// <summary>A user's permission codes from tasklist "*100**105*..."; the remote-contactor role (5000 and up), set elsewhere, stays.</summary>
    [Api("MultipleAPIs.aspx", "LDSaveUserPermissions")]
    static object SavePermissions(Req r)
    {
        if (r.User is not { } u) return null;
        var codes = (r["tasklist"] ?? "").Split('*', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s, out int n) ? n : -1).ToList();
        if (codes.Contains(-1)) return 400;
        u.Permissions = codes.Union(u.Permissions.Where(n => n >= 5000)).ToList();
        return "";
    }

    [Api("GetTWCardAPI.aspx")]
    static object WildCards(Req r) => (r.User?.WildCards() ?? new()).Select(c => new { TankWildCard = c }).ToList();

    /// <summary>Adds a tank wildcard of the user's own client; 400 for a malformed one.</summary>
    [Api("SaveTWCardAPI.aspx")]
    static object SaveWildCard(Req r)
    {
        if (r.User is not { } u) return null;
        string card = r["tankwildcard"];
        if (!TankWildCard.Valid(card, u.ClientID)) return 400;
        var cards = u.WildCards();
        if (!cards.Contains(card)) r.S.SetWildCards(u, cards.Append(card).ToList());
        return "";
    }

    [Api("DeleteTWCardAPI.aspx")]
    static object DeleteWildCard(Req r)
    {
        string card = r["tankwildcard"];
        if (r.User is not { } u || !u.WildCards().Contains(card)) return null;
        r.S.SetWildCards(u, u.WildCards().Where(c => c != card).ToList());
        return "";
    }

    /// <summary>The user's site-ping preference: one row when on, none when off.</summary>
    [Api("MultipleAPIs.aspx", "GetSitePingPref")]
    static object SitePingPref(Req r) => r.User is { SitePing: true } u ? new[] { new { u.UserName } } : Array.Empty<object>();

    [Api("MultipleAPIs.aspx", "SaveSitePingRef")]
    static object SaveSitePingPref(Req r)
    {
        if (r.User is not { } u) return null;
        if (!bool.TryParse(r["prefchoice"], out bool on)) return 400;
        u.SitePing = on;
        return "";
    }

    // The older user pages: LoginAPI.aspx with the caller's own name and password; a blank answer when they are wrong,
    // the caller may not manage users (700), or the user named (LoginName) is not of the caller's client.

    static User Manager(Req r) => r.S.Login(r["username"], r["Password"]) is { } me && me.Permissions.Contains(700) ? me : null;

    static User Managed(Req r) => Manager(r) is { } me && r.S.User(r["LoginName"]) is { } u && u.ClientID == me.ClientID ? u : null;

    static XElement UserRows(IEnumerable<User> users) => new("NewDataSet", users.OrderBy(u => u.UserName, StringComparer.OrdinalIgnoreCase)
        .Select(u => new XElement("UserList", E("UserName", u.UserName), E("ContactName", u.ContactName), E("ContactEMail", u.ContactEMail),
            E("ContactCellPhoneNumber", u.ContactCellPhoneNumber), E("UserRoll", u.UserRoll))));

    [Api("LoginAPI.aspx", "40")]
    static object Users(Req r) => Manager(r) is { } me ? UserRows(r.S.UsersOf(me.ClientID)) : "";

    /// <summary>Edits a user's contact name, cell, mail and (when one is chosen) role.</summary>
    [Api("LoginAPI.aspx", "43")]
    static object EditUser(Req r)
    {
        if (Managed(r) is not { } u) return "";
        (u.ContactName, u.ContactCellPhoneNumber, u.ContactEMail) = (r["ContactName"], r["ContactCellPhoneNumber"], r["ContactEMail"]);
        if (!string.IsNullOrEmpty(r["UserRoll"])) u.UserRoll = r["UserRoll"];
        return UserInfo(u, "43");
    }

    /// <summary>Deletes a user; never an Admin nor the caller.</summary>
    [Api("LoginAPI.aspx", "46")]
    static object DeleteUser(Req r)
    {
        if (Managed(r) is not { } u || u.UserRoll == "Admin" || u.UserName == r.User.UserName) return "";
        r.S.Users.Remove(u);
        return UserRows(r.S.UsersOf(u.ClientID));
    }

    /// <summary>Adds a user of the caller's client with a name (their contact name until edited), password and role; blank when the name is taken.</summary>
    [Api("LoginAPI.aspx", "48")]
    static object NewUser(Req r)
    {
        var u = new User { UserName = r["NewUserName"], Password = r["Newpassword"], UserRoll = r["NewUserRoll"], ContactName = r["NewUserName"], ContactEMail = "", ContactCellPhoneNumber = "" };
        if (Manager(r) is not { } me || string.IsNullOrEmpty(u.Password)) return "";
        u.ClientID = me.ClientID;
        return r.S.AddUser(u) ? UserInfo(u, "48") : "";
    }
}
