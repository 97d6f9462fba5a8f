// Stands in for the backend web service's remote-contactor alarm actions: which recipient ("destination") an alarm of a
// device's input is passed on to, and how. A recipient is the destinations of a client under one display name (at most
// a text, an email and a voice destination). An action set up from the pages goes to both alarms of a device (the
// paired alarm: inputs 01 and 02 hold alarm IDs n and n+1).
namespace RendaNix.Server;

public partial class Store
{
    public List<RCAction> RCActions { get; set; } = new();

    public RCDestination RCDestination(string id) => RCDestinations.Find(d => d.ActionEmailID.ToString() == id);
    /// <summary>The device and input an alarm ID belongs to, or nulls.</summary>
    public (Contactor Device, ContactorInput Input) RCAlarm(string alarmID) => Contactors.SelectMany(c => c.Inputs.Select(i => (c, i)))
        .FirstOrDefault(x => x.i.AlarmID.ToString() == alarmID);
    /// <summary>Removes destinations and every action that goes to them.</summary>
    public void RemoveDestinations(Func<RCDestination, bool> which)
    {
        var gone = RCDestinations.Where(which).Select(d => d.ActionEmailID).ToList();
        RCDestinations.RemoveAll(d => gone.Contains(d.ActionEmailID));
        RCActions.RemoveAll(a => gone.Contains(a.ActionEmailID));
    }
}

/// <summary>ActionType "textemail" sends mail to a text or email destination, "email" only to an email destination,
/// "voice" calls a voice destination.</summary>
public class RCAction
{
    public int ActionID { get; set; }
    public int AlarmID { get; set; }
    public int ActionEmailID { get; set; }
    public string ActionType { get; set; } = "textemail";
    public bool Enabled { get; set; } = true;

    public static bool Fits(string actionType, RCDestination d) => actionType switch
    {
        "textemail" => d.ActionType is "textemail" or "email",
        "email" or "voice" => d.ActionType == actionType,
        _ => false,
    };
}
