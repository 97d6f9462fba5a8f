// Stands in for the backend web service's remote-contactor alarm answers (MultipleAPIs.aspx, and GetActionsAPI.aspx for
// a device's alarm): a device input's alarm and its edit, the client's recipients and their destinations, and the
// actions that pass an alarm on to them, computed from and written to the Store. A save refused is a 400, an unknown
// record a 404, an action already set up a 409.
using System.Text.RegularExpressions;

namespace RendaNix.Server;

static class RCAlarmsApi
{
    /// <summary>The kind a destination's address has: "textemail" (ten digits @ a gateway), "email" (a mail address) or "voice" (ten digits); null for none.</summary>
    internal static string Kind(string address) =>
        Regex.IsMatch(address ?? "", @"^\d{10}@[\w\-]+(\.[\w\-]+)+$") ? "textemail"
        : Regex.IsMatch(address ?? "", @"^[\w\.\-]+@[\w\-]+(\.[\w\-]+)+$") ? "email"
        : Regex.IsMatch(address ?? "", @"^\d{10}$") ? "voice" : null;

    /// <summary>How a destination is shown in the pickers and lists: its name and address.</summary>
    static string Label(RCDestination d) => $"{d.DisplayName} ({d.Address})";
    static bool Mail(RCDestination d) => d.ActionType is "textemail" or "email";
    static IEnumerable<RCDestination> Of(Req r, string client) => r.S.RCDestinations.Where(d => d.ClientID.ToString() == r[client]);
    static string ClientOf(Req r, Contactor c) => r.S.Site(c.SiteID)?.ClientID.ToString();

    // ---- a device input's alarm ----

    /// <summary>The alarm on an input (TankID): its answer now, and when it last answered No (the bad condition), in the device's zone.</summary>
    [Api("MultipleAPIs.aspx", "RCGetAlarmList")]
    static object Alarms(Req r)
    {
        var c = r.S.Contactor(r["InputIdentifier"]);
        return (c?.Inputs ?? new()).Where(i => c.SiteID + i.InputIdentifier == r["InputIdentifier"]).Select(i =>
        {
            var bad = c.Reports.Where(p => i.Answer(p) == "No").MaxBy(p => p.Time);
            string last = bad == null ? "" : ContactorApi.Time(c.Local(bad.Time), r["timeformat"]);
            return new { i.AlarmID, i.AlarmName, Status = i.Answer(c.Latest), i.SetPoint, LastSetDate = last, i.Enabled };
        }).ToList();
    }

    /// <summary>The question, its sense (Normal/Reverse, sent as SetPoint and ReverseSense alike) and whether it is on.</summary>
    [Api("MultipleAPIs.aspx", "RCEditAlert")]
    static object EditAlarm(Req r)
    {
        if (r.S.Contactor(r["InputIdentifier"]) is not { } c || c.Inputs.Find(i => c.SiteID + i.InputIdentifier == r["InputIdentifier"]) is not { } input) return 404;
        string sense = r["ReverseSense"] ?? r["SetPoint"];
        if (string.IsNullOrWhiteSpace(r["AlarmName"]) || sense is not ("Normal" or "Reverse") || r["SetPoint"] != sense || !bool.TryParse(r["Enabled"], out bool on)) return 400;
        (input.AlarmName, input.SetPoint, input.Enabled) = (r["AlarmName"].Trim(), sense, on);
        return "";
    }

    // ---- an alarm's actions ----

    /// <summary>The actions of a device's alarm (null for another alarm: AlertsApi answers those).</summary>
    internal static object Actions(Req r) => r.S.RCAlarm(r["AlarmID"]).Input == null ? null : r.S.RCActions
        .Where(a => a.AlarmID.ToString() == r["AlarmID"]).OrderBy(a => a.ActionID).Select(a => (a, d: r.S.RCDestination(a.ActionEmailID.ToString())))
        .Select(x => new
        {
            ActionID = x.a.ActionID.ToString(), ActionType = x.a.ActionType == "voice" ? "Send a telephone voice message" : "Send an email",
            ActionTypeMoreSpecific = x.d.ActionType switch { "textemail" => "Send text", "email" => "Send email", _ => "Send voice" },
            actionactive = x.a.Enabled ? "Yes" : "No", Destination = Label(x.d), ActionEmailID = x.d.ActionEmailID.ToString(),
        }).ToList();

    /// <summary>An action of the alarm, and of its paired alarm (SecondAlarmID, the other input's; may be empty), to a
    /// destination of the client that the action type reaches.</summary>
    [Api("MultipleAPIs.aspx", "RCAddNewAction")]
    static object AddAction(Req r)
    {
        var (c, input) = r.S.RCAlarm(r["AlarmID"]);
        if (c == null) return 404;
        string type = r["ActionType"], second = r["SecondAlarmID"] ?? "";
        var d = r.S.RCDestination(r["OutputIdentifier"]);
        if (ClientOf(r, c) != r["ClientID"] || d == null || d.ClientID.ToString() != r["ClientID"] || !RCAction.Fits(type, d)
            || second != "" && !c.Inputs.Any(i => i != input && i.AlarmID.ToString() == second)) return 400;
        if (r.S.RCActions.Any(a => a.AlarmID == input.AlarmID && a.ActionEmailID == d.ActionEmailID)) return 409;
        foreach (int alarm in new[] { r["AlarmID"], second }.Where(x => x != "").Select(int.Parse))
            if (!r.S.RCActions.Any(a => a.AlarmID == alarm && a.ActionEmailID == d.ActionEmailID))
                r.S.RCActions.Add(new RCAction { ActionID = Store.NextID(r.S.RCActions.Select(a => a.ActionID)), AlarmID = alarm, ActionEmailID = d.ActionEmailID, ActionType = type });
        return "";
    }

    [Api("MultipleAPIs.aspx", "RCGetActionInfo")]
    static object ActionInfo(Req r) => r.S.RCActions.Where(a => a.ActionID.ToString() == r["ActionID"])
        .Select(a => new { EnabledYesNo = a.Enabled ? "Yes" : "No", DisplayName = Label(r.S.RCDestination(a.ActionEmailID.ToString())) }).ToList();

    /// <summary>Turns an action on or off; its destination may change to another of the client's that its type reaches.</summary>
    [Api("MultipleAPIs.aspx", "RCSaveActionEdit")]
    static object SaveAction(Req r)
    {
        if (r.S.RCActions.Find(a => a.ActionID.ToString() == r["ActionID"]) is not { } a) return 404;
        var d = r.S.RCDestination(r["OutputIdentifier"]);
        if (!bool.TryParse(r["Enabled"], out bool on) || d == null || d.ClientID != r.S.RCDestination(a.ActionEmailID.ToString()).ClientID || !RCAction.Fits(a.ActionType, d)) return 400;
        (a.Enabled, a.ActionEmailID) = (on, d.ActionEmailID);
        return "";
    }

    /// <summary>Removes an action; one already gone is no fault (the pages remove both of a pair by their first and last ID).</summary>
    [Api("MultipleAPIs.aspx", "RCDeleteAction")]
    static object DeleteAction(Req r)
    {
        if (!int.TryParse(r["ActionID"], out int id)) return 400;
        r.S.RCActions.RemoveAll(a => a.ActionID == id);
        return "";
    }

    // ---- destinations ----

    [Api("MultipleAPIs.aspx", "RCGetUserList")]
    static object MailDestinations(Req r) => Of(r, "ClientID").Where(Mail).OrderBy(d => d.DisplayName)
        .Select(d => new { ActionEmailID = d.ActionEmailID.ToString(), DisplayNamee = Label(d) }).ToList();

    [Api("MultipleAPIs.aspx", "RCGetUserListVoice")]
    static object VoiceDestinations(Req r) => Of(r, "ClientID").Where(d => d.ActionType == "voice").OrderBy(d => d.DisplayName)
        .Select(d => new { ActionEmailID = d.ActionEmailID.ToString(), DisplayNamee = Label(d) }).ToList();

    [Api("MultipleAPIs.aspx", "RCDeleteDestination")]
    static object DeleteMailDestination(Req r) => DeleteDestination(r, r["ActionEmailID"], true);

    [Api("MultipleAPIs.aspx", "RCDeleteDestinationVoice")]
    static object DeleteVoiceDestination(Req r) => DeleteDestination(r, r["ActionVoiceID"], false);

    static object DeleteDestination(Req r, string id, bool mail)
    {
        if (r.S.RCDestination(id) is not { } d || Mail(d) != mail) return 404;
        r.S.RemoveDestinations(x => x == d);
        return "";
    }

    /// <summary>A destination as name, cell (the address before "@", or the number) and carrier gateway (after "@").</summary>
    [Api("MultipleAPIs.aspx", "RCGetDestinationInfoForEdit")]
    static object DestinationInfo(Req r) => r.S.RCDestination(r["ActionEmailID"]) is { } d && Mail(d) == (r["actiontype"] != "voice")
        ? new[] { new { d.DisplayName, Cell = d.Address.Split('@')[0], Carrier = d.Address.Contains('@') ? d.Address[(d.Address.IndexOf('@') + 1)..] : "" } }
        : Array.Empty<object>();

    /// <summary>A new name and address; the address keeps the destination's kind (a text destination ten digits @ a gateway).</summary>
    [Api("MultipleAPIs.aspx", "RCSaveChangeDestination")]
    static object SaveDestination(Req r)
    {
        if (r.S.RCDestination(r["ActionEmailID"]) is not { } d) return 404;
        string kind = Kind(r["Address"]);
        if (string.IsNullOrWhiteSpace(r["Name"]) || Mail(d) != (r["actiontype"] != "voice")
            || !(kind == d.ActionType || d.ActionType == "email" && kind == "textemail")) return 400;
        (d.DisplayName, d.Address) = (r["Name"].Trim(), r["Address"]);
        return "";
    }

    // ---- recipients: a client's destinations by display name ----

    [Api("MultipleAPIs.aspx", "RCGetListOfRecipients")]
    static object Recipients(Req r) => Of(r, "ClientID").Select(d => d.DisplayName).Distinct().Order().Select(n => new { DisplayName = n }).ToList();

    /// <summary>A recipient's destinations: id and address (ten digits@gateway, a mail address or a number).</summary>
    [Api("MultipleAPIs.aspx", "RCGetRecipientInfo")]
    static object Recipient(Req r) => Of(r, "ClientID").Where(d => d.DisplayName == r["DisplayName"]?.Trim()).OrderBy(d => d.ActionEmailID)
        .Select(d => new { id = d.ActionEmailID.ToString(), info = d.Address }).ToList();

    /// <summary>The actions that pass the alarm or its pair on to a destination of the client.</summary>
    [Api("MultipleAPIs.aspx", "RCCheckIfActionSetUp")]
    static object ActionsTo(Req r) => r.S.RCDestination(r["id"])?.ClientID.ToString() != r["clientid"] ? Array.Empty<object>() : r.S.RCActions
        .Where(a => a.ActionEmailID.ToString() == r["id"] && (a.AlarmID.ToString() == r["alarmid"] || a.AlarmID.ToString() == r["secondalarmid"]))
        .OrderBy(a => a.ActionID).Select(a => new { a.ActionID }).ToList();

    /// <summary>A destination's new address, of the kind it is (ActionType text, email or voice).</summary>
    [Api("MultipleAPIs.aspx", "RCUpdateRecipientInfo")]
    static object UpdateRecipient(Req r)
    {
        if (r.S.RCDestination(r["id"]) is not { } d) return 404;
        string type = r["ActionType"] == "text" ? "textemail" : r["ActionType"];
        if (d.ActionType != type || !(Kind(r["address"]) == type || type == "email" && Kind(r["address"]) == "textemail")) return 400;
        d.Address = r["address"];
        return "";
    }

    /// <summary>A recipient goes: its text, email and voice destinations (ids may be empty) and all their actions.</summary>
    [Api("MultipleAPIs.aspx", "RCDeleteAllActionsBasedOnRecipientName")]
    static object DeleteRecipient(Req r)
    {
        var ids = new[] { r["textid"], r["emailid"], r["voiceid"] }.Where(x => !string.IsNullOrEmpty(x)).ToList();
        if (!r.S.RCDestinations.Any(d => ids.Contains(d.ActionEmailID.ToString()))) return 404;
        r.S.RemoveDestinations(d => ids.Contains(d.ActionEmailID.ToString()));
        return "";
    }
}
