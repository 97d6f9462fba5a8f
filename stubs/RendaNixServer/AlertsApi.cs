// Stands in for the backend web service: a tank's alarms (GetAlarmsAPI, SaveNewAlert, AlertEditAPI, DeleteAlertAPI),
// an alarm's actions and their destinations (GetActionsAPI, SaveNewActionAPI, ActionEditAPI, GetOutputIdentifierIDAPI,
// SaveNewDestinationAPI) and the client's contacts (ActionAPI.aspx), computed from the Store.
using System.Xml.Linq;
using static RendaNix.Server.LoginApi;

namespace RendaNix.Server;

static class AlertsApi
{
    /// <summary>Alarm types: what the alarm watches and the set points it takes (null: none, any whole number ≥ 0 or empty is kept).</summary>
    internal static readonly Dictionary<int, (string Description, int? Min, int? Max)> AlarmTypes = new()
    {
        [1] = ("Tank Low Level", 0, 100),          // percent full
        [2] = ("Tank High Level", 0, 100),
        [3] = ("Tank New Posting", 1, 1),          // every new reading
        [40] = ("Tank Load Detection", null, null),
        [41] = ("Tank Unload Detection", null, null),
        [42] = ("Tank Battery Low Detection", 0, 3000), // volts x 100
    };

    /// <summary>Action types: how the alarm is passed on, and the kind of contact it goes to.</summary>
    internal static readonly Dictionary<int, (string Name, string Kind, string CommType)> ActionTypes = new()
    {
        [3] = ("Send an email", "email", "Email"),
        [9] = ("Send a report", "report", "Fax"),
        [2] = ("Send a telephone voice message", "voice", "Voice"),
    };

    internal static bool SetPointFits(int type, string setPoint) => AlarmTypes[type] is var t && t.Min == null
        ? setPoint == "" || int.TryParse(setPoint, out int n) && n >= 0
        : int.TryParse(setPoint, out int v) && v >= t.Min && v <= t.Max;

    /// <summary>A mail address (user@host.domain), or a phone or fax number of 7 digits or more.</summary>
    internal static bool AddressFits(string commType, string address) => commType == "Email"
        ? System.Net.Mail.MailAddress.TryCreate(address, out var m) && m.Address == address && m.Host.Contains('.')
        : address != null && address.Count(char.IsDigit) >= 7 && address.All(c => char.IsDigit(c) || " -()+.".Contains(c));

    [Api("GetAlarmsAPI.aspx")]
    static object Alarms(Req r) => r.S.Alarms.Where(a => a.InputIdentifier == r["InputIdentifier"]).OrderBy(a => a.AlarmID)
        .Select(a => new { a.AlarmID, a.AlarmName, AlarmTypes[a.AlarmTypeID].Description, a.SetPoint }).ToList();

    /// <summary>A new alarm on a tank of the client; 400 for an unknown type, a set point out of its range or no name.</summary>
    [Api("SaveNewAlert.aspx")]
    static object SaveAlarm(Req r)
    {
        var tank = r.S.Tanks.Find(t => t.TankID == r["InputIdentifier"]);
        if (tank == null || r.S.Site(tank.SiteID)?.ClientID.ToString() != r["ClientID"]) return 404;
        if (!int.TryParse(r["AlarmTypeID"], out int type) || !AlarmTypes.ContainsKey(type) || !SetPointFits(type, r["SetPoint"] ?? "")
            || string.IsNullOrWhiteSpace(r["AlarmName"])) return 400;
        r.S.Alarms.Add(new Alarm { AlarmID = Store.NextID(r.S.Alarms.Select(a => a.AlarmID)), InputIdentifier = tank.TankID,
            AlarmTypeID = type, AlarmName = r["AlarmName"].Trim(), SetPoint = r["SetPoint"] ?? "" });
        return "";
    }

    [Api("AlertEditAPI.aspx")]
    static object EditAlarm(Req r)
    {
        if (r.S.Alarm(r["AlarmID"]) is not { } a) return 404;
        if (string.IsNullOrWhiteSpace(r["AlarmName"]) || !SetPointFits(a.AlarmTypeID, r["SetPoint"] ?? "")) return 400;
        (a.AlarmName, a.SetPoint) = (r["AlarmName"].Trim(), r["SetPoint"]);
        return "";
    }

    /// <summary>Removes an alarm and the actions it sets off.</summary>
    [Api("DeleteAlertAPI.aspx")]
    static object DeleteAlarm(Req r)
    {
        if (r.S.Alarm(r["AlarmID"]) is not { } a) return 404;
        r.S.Alarms.Remove(a);
        r.S.Actions.RemoveAll(x => x.AlarmID == a.AlarmID);
        return "";
    }

    /// <summary>A tank alarm's actions; a device's alarm's come from RCAlarmsApi.</summary>
    [Api("GetActionsAPI.aspx")]
    static object Actions(Req r) => RCAlarmsApi.Actions(r) ?? r.S.Actions.Where(x => x.AlarmID.ToString() == r["AlarmID"]).OrderBy(x => x.ActionID).Select(x =>
    {
        var c = r.S.Contact(x.OutputIdentifierID.ToString());
        return new
        {
            ActionID = x.ActionID.ToString(), ActionType = ActionTypes[x.ActionTypeID].Kind, ActionTypeMoreSpecific = ActionTypes[x.ActionTypeID].Name,
            actionactive = x.Enabled.ToString(), Destination = $"{c?.DisplayName} ({c?.Address})", ActionEmailID = x.OutputIdentifierID.ToString(),
        };
    }).ToList();

    /// <summary>A new action of an alarm to one of the client's contacts of the kind the action type sends to (400 otherwise); 409 if that contact already has an action of this alarm.</summary>
    [Api("SaveNewActionAPI.aspx")]
    static object SaveAction(Req r)
    {
        var a = r.S.Alarm(r["AlarmID"]);
        var c = r.S.Contact(r["OutputIdentifierID"]);
        if (a == null || c == null || c.ClientID.ToString() != r["ClientID"]) return 404;
        if (!int.TryParse(r["ActionTypeID"], out int type) || !ActionTypes.TryGetValue(type, out var t) || t.CommType != c.CommType
            || !int.TryParse(r["ReportID"], out int report) || report <= 0) return 400;
        if (r.S.Actions.Any(x => x.AlarmID == a.AlarmID && x.OutputIdentifierID == c.RecordNumber)) return 409;
        r.S.Actions.Add(new AlarmAction { ActionID = Store.NextID(r.S.Actions.Select(x => x.ActionID)), AlarmID = a.AlarmID,
            ActionTypeID = type, ReportID = report, OutputIdentifierID = c.RecordNumber });
        return "";
    }

    [Api("ActionEditAPI.aspx")]
    static object EditAction(Req r)
    {
        var x = r.S.Actions.Find(x => x.ActionID.ToString() == r["ActionID"]);
        if (x == null) return 404;
        if (!bool.TryParse(r["Enabled"], out bool on)) return 400;
        x.Enabled = on;
        return "";
    }

    [Api("GetOutputIdentifierIDAPI.aspx", "DeleteAction")]
    static object DeleteAction(Req r) => r.S.Actions.RemoveAll(x => x.ActionID.ToString() == r["ActionID"]) > 0 ? "" : 404;

    /// <summary>The client's contacts that an action type sends to (code = ActionTypeID), as output identifiers.</summary>
    [Api("GetOutputIdentifierIDAPI.aspx", "3"), Api("GetOutputIdentifierIDAPI.aspx", "9"), Api("GetOutputIdentifierIDAPI.aspx", "2")]
    static object Destinations(Req r) => r.S.Contacts
        .Where(c => c.ClientID.ToString() == r["ClientID"] && c.CommType == ActionTypes[int.Parse(r["code"])].CommType).OrderBy(c => c.RecordNumber)
        .Select(c => new { OutputIdentifierID = c.RecordNumber.ToString(), c.DisplayName }).ToList();

    /// <summary>A new mail contact of the client; 400 for a blank name or an address that is not a mail address.</summary>
    [Api("SaveNewDestinationAPI.aspx")]
    static object SaveDestination(Req r)
    {
        if (!r.S.Clients.Any(c => c.ClientID.ToString() == r["ClientID"])) return 404;
        if (string.IsNullOrWhiteSpace(r["DisplayName"]) || !AddressFits("Email", r["Address"])) return 400;
        r.S.Contacts.Add(new Contact { RecordNumber = Store.NextID(r.S.Contacts.Select(c => c.RecordNumber)), ClientID = int.Parse(r["ClientID"]),
            CommType = "Email", DisplayName = r["DisplayName"].Trim(), Address = r["Address"] });
        return "";
    }

    // ---- contacts (ActionAPI.aspx): the signed-in user's client's; 401 for wrong credentials ----

    static XElement Recipients(Req r, int client, string code, string message) => new("RecipientList",
        new XElement("ResponseCode", E("ResponseCode", code), E("Message", message)),
        r.S.Contacts.Where(c => c.ClientID == client).OrderBy(c => c.RecordNumber).Select(c => new XElement(c.CommType == "Email" ? "ActionEMail" : "Action" + c.CommType,
            E("ClientID", c.ClientID), E("RecordNumber", c.RecordNumber), E("DisplayName", c.DisplayName),
            E(c.CommType switch { "Email" => "Address", "Voice" => "PhoneNumber", _ => "FaxNumber" }, c.Address))));

    /// <summary>The user's client's contact of this number and type, or null.</summary>
    static Contact Own(Req r, User u, string number, string commType) => r.S.Contact(number) is { } c && c.ClientID == u.ClientID && c.CommType == commType ? c : null;

    [Api("ActionAPI.aspx", "10")]
    static object Contacts(Req r) => r.S.Login(r["UserName"], r["Password"]) is { } u ? Recipients(r, u.ClientID, "10", "") : 401;

    /// <summary>Changes a contact's name and address (Address, PhoneNumber or Fax by its type); 400 if they don't fit the type.</summary>
    [Api("ActionAPI.aspx", "12")]
    static object EditContact(Req r)
    {
        if (r.S.Login(r["UserName"], r["Password"]) is not { } u) return 401;
        if (Own(r, u, r["RecordNumber"], r["CommType"]) is not { } c) return 404;
        string address = r[c.CommType switch { "Email" => "Address", "Voice" => "PhoneNumber", _ => "Fax" }]?.Trim();
        if (string.IsNullOrWhiteSpace(r["DisplayName"]) || !AddressFits(c.CommType, address)) return 400;
        (c.DisplayName, c.Address) = (r["DisplayName"].Trim(), address);
        return Recipients(r, u.ClientID, "12", "Record updated");
    }

    /// <summary>Gives contact CopyTo an action (of its own type) for every alarm that contact CopyFrom has an action of.</summary>
    [Api("ActionAPI.aspx", "14")]
    static object CopyActions(Req r)
    {
        if (r.S.Login(r["UserName"], r["Password"]) is not { } u) return 401;
        if (Own(r, u, r["CopyFrom"], r["CommTypeFrom"]) is not { } from || Own(r, u, r["CopyTo"], r["CommTypeTo"]) is not { } to || from == to) return 404;
        int type = ActionTypes.First(t => t.Value.CommType == to.CommType).Key, copied = 0;
        foreach (var x in r.S.Actions.Where(x => x.OutputIdentifierID == from.RecordNumber).ToList())
            if (!r.S.Actions.Any(y => y.AlarmID == x.AlarmID && y.OutputIdentifierID == to.RecordNumber))
            {
                r.S.Actions.Add(new AlarmAction { ActionID = Store.NextID(r.S.Actions.Select(y => y.ActionID)), AlarmID = x.AlarmID,
                    ActionTypeID = type, ReportID = x.ReportID, OutputIdentifierID = to.RecordNumber, Enabled = x.Enabled });
                copied++;
            }
        return Recipients(r, u.ClientID, "14", copied + " actions copied");
    }

    /// <summary>Removes a contact and the actions sent to it.</summary>
    [Api("ActionAPI.aspx", "16")]
    static object DeleteContact(Req r)
    {
        if (r.S.Login(r["UserName"], r["Password"]) is not { } u) return 401;
        if (Own(r, u, r["RecordNumber"], r["CommType"]) is not { } c) return 404;
        r.S.Contacts.Remove(c);
        r.S.Actions.RemoveAll(x => x.OutputIdentifierID == c.RecordNumber);
        return Recipients(r, u.ClientID, "16", "Record deleted");
    }
}
