// Stands in for the backend web service's remote-contactor records: the devices (each is also a Site of its client:
// SiteID = ClientID + 4-digit device ID, its two contact inputs TankID = SiteID + "01"/"02"), their reports, notes and
// auto-send schedules, the serial numbers a reseller hands on to its clients, and the recipients ("destinations") that
// alert actions go to. Users are the Store's users; their remote-contactor role is the permission code 5000-5003.
using System.Globalization;

namespace RendaNix.Server;

public partial class Store
{
    public List<Contactor> Contactors { get; set; } = new();
    public List<RCSerial> RCSerials { get; set; } = new();
    public List<ContactorNote> ContactorNotes { get; set; } = new();
    public List<AutoSend> AutoSends { get; set; } = new();
    public List<RCDestination> RCDestinations { get; set; } = new();

    /// <summary>A device by its SiteID, or by the TankID of one of its inputs (the SiteID and 2 digits).</summary>
    public Contactor Contactor(string id) => id == null ? null : Contactors.Find(c => c.SiteID == id || id.Length == c.SiteID.Length + 2 && id.StartsWith(c.SiteID));
    public bool SerialInUse(string serial) => Contactors.Any(c => c.SerialNumber == serial);
    /// <summary>Gives the users without a ContactID one, in list order.</summary>
    public void NumberContacts()
    {
        foreach (var u in Users.Where(u => u.ContactID == 0)) u.ContactID = Users.Max(x => x.ContactID) + 1;
    }
    public User UserByContact(string id)
    {
        NumberContacts();
        return Users.Find(u => u.ContactID.ToString() == id);
    }
}

public partial class Client
{
    /// <summary>The client (a reseller) that set this client up and hands it serial numbers; null for none.</summary>
    public int? ResellerID { get; set; }
}

public partial class User
{
    public int ContactID { get; set; }
    /// <summary>The remote-contactor role: 5000 Basic User, 5001 Installer, 5002 Admin, 5003 Reseller; 0 for none.</summary>
    public int RCRole => Permissions.Where(p => p is >= 5000 and <= 5003).DefaultIfEmpty(0).Max();
    public static readonly string[] RCRoles = { "Basic User", "Installer", "Admin", "Reseller" };
}

/// <summary>A remote contactor: its name and place are its Site's; TimeZone is the hours from Central time the device
/// keeps (-3.000 Alaska ... 1.000 Eastern), by which its report times are shown.</summary>
public class Contactor
{
    public string SiteID { get; set; }
    public string SerialNumber { get; set; }
    public decimal TimeZone { get; set; }
    public bool Active { get; set; } = true;
    public List<ContactorInput> Inputs { get; set; } = new();
    /// <summary>What the device reported, times in Central time.</summary>
    public List<ContactorReport> Reports { get; set; } = new();

    public ContactorInput Input(string id) => Inputs.Find(i => i.InputIdentifier == id || SiteID + i.InputIdentifier == id);
    public DateTime Local(DateTime central) => central.AddHours((double)TimeZone);
    public ContactorReport Latest => Reports.MaxBy(r => r.Time);

    /// <summary>The zones the pages offer: their picker text, the hours from Central time, the hours west of UTC.</summary>
    public static readonly (string Name, decimal FromCentral, int WestOfUtc)[] Zones =
    {
        ("Atlantic Standard Time (AST)", 2.000m, 4), ("Eastern Standard Time (ET)", 1.000m, 5), ("Central Standard Time (CT)", 0.000m, 6),
        ("Mountain Standard Time (MT)", -1.000m, 7), ("Pacific Standard Time (PT)", -2.000m, 8), ("Alaskan Standard Time (AKT)", -3.000m, 9),
        ("Hawaiian Standard Time (HAT)", -5.000m, 10), ("Samoa Standard Time (ST)", -6.000m, 11),
    };

    /// <summary>A zone given as its picker text ("Central Standard Time (CT)"), its name, or hours from Central ("-3.000").</summary>
    public static bool Zone(string s, out decimal fromCentral)
    {
        var z = Zones.FirstOrDefault(z => s != null && (z.Name == s || z.Name.StartsWith(s + " (")));
        if (z.Name == null && decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) z = Zones.FirstOrDefault(x => x.FromCentral == d);
        fromCentral = z.FromCentral;
        return z.Name != null;
    }
}

/// <summary>One contact input and the alarm on it. Answer: "Yes" when the contact is closed (or open, with Reverse sense).</summary>
public class ContactorInput
{
    public string InputIdentifier { get; set; }
    public int AlarmID { get; set; }
    public string AlarmName { get; set; }
    public bool Enabled { get; set; } = true;
    public string SetPoint { get; set; } = "Normal";

    public string Answer(ContactorReport r) => r == null ? "" : r.Closed[InputIdentifier == "01" ? 0 : 1] ^ SetPoint == "Reverse" ? "Yes" : "No";
}

public class ContactorReport
{
    public DateTime Time { get; set; }
    /// <summary>Inputs 01 and 02: contact closed.</summary>
    public bool[] Closed { get; set; } = new bool[2];
    public double BatteryVoltage { get; set; }
    public string BatteryStatus => BatteryVoltage < 3.3 ? "Low" : "Good";
}

/// <summary>A serial number: the reseller it came from and the client holding it (in use once a device has it).</summary>
public class RCSerial
{
    public string SerialNumber { get; set; }
    public int ResellerID { get; set; }
    public int ClientID { get; set; }
}

public class ContactorNote
{
    public int GenericID { get; set; }
    public string SiteID { get; set; }
    public string Note { get; set; }
    public string Author { get; set; }
    public DateTime Created { get; set; }
}

/// <summary>A device's report schedule (index 0 or 1): time of day in its zone, days "SMTWTFS" (upper case: on).</summary>
public class AutoSend
{
    public int SiteCommID { get; set; }
    public string SiteID { get; set; }
    public int Index { get; set; }
    public int Hour { get; set; }
    public int Minutes { get; set; }
    public string Days { get; set; }
    public string TimeZone { get; set; }
    public int WestOfUtc { get; set; }
    public bool Enabled { get; set; } = true;

    /// <summary>The schedule in UTC, as the device's file holds it: the days move on one when the time passes midnight.</summary>
    public string Utc()
    {
        int h = Hour + WestOfUtc;
        string days = h >= 24 ? Days[^1] + Days[..^1] : Days;
        return $"{new string(days.Select((c, i) => char.IsUpper(c) ? "SMTWTFS"[i] : '-').ToArray())} {h % 24:00}:{Minutes:00} UTC";
    }
}

/// <summary>Where an alert action goes: Address is digits@gateway (textemail), a mail address (email) or a number (voice).</summary>
public class RCDestination
{
    public int ActionEmailID { get; set; }
    public int ClientID { get; set; }
    public string DisplayName { get; set; }
    public string Address { get; set; }
    public string ActionType { get; set; } = "textemail";
}
