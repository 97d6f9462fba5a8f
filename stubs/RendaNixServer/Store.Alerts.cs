// Stands in for the backend web service's alarm tables: the alarms set on an input (a tank), the actions an alarm
// sets off, and the client's contacts (output identifiers: mail addresses, phone numbers for voice messages, fax
// numbers) that actions are sent to. Kept in memory, seeded from seed.json.
namespace RendaNix.Server;

public partial class Store
{
    public List<Alarm> Alarms { get; set; } = new();
    public List<AlarmAction> Actions { get; set; } = new();
    public List<Contact> Contacts { get; set; } = new();

    public Alarm Alarm(string id) => Alarms.Find(a => a.AlarmID.ToString() == id);
    public Contact Contact(string id) => Contacts.Find(c => c.RecordNumber.ToString() == id);
    /// <summary>One more than the highest id in use (alarms, actions and contacts each count on their own).</summary>
    public static int NextID(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;
}

public partial class Alarm
{
    public int AlarmID { get; set; }
    /// <summary>The TankID the alarm watches.</summary>
    public string InputIdentifier { get; set; }
    public int AlarmTypeID { get; set; }
    public string AlarmName { get; set; }
    public string SetPoint { get; set; } = "";
}

public partial class AlarmAction
{
    public int ActionID { get; set; }
    public int AlarmID { get; set; }
    /// <summary>3 send an email, 9 send a report, 2 send a telephone voice message.</summary>
    public int ActionTypeID { get; set; }
    public int ReportID { get; set; }
    /// <summary>The contact's RecordNumber.</summary>
    public int OutputIdentifierID { get; set; }
    public bool Enabled { get; set; } = true;
}

public partial class Contact
{
    /// <summary>Unique over all contacts; it is also the output identifier that actions are sent to.</summary>
    public int RecordNumber { get; set; }
    public int ClientID { get; set; }
    /// <summary>"Email", "Voice" or "Fax".</summary>
    public string CommType { get; set; }
    public string DisplayName { get; set; }
    /// <summary>The mail address, or the phone or fax number.</summary>
    public string Address { get; set; }
}
