// Stands in for the backend web service's database: clients, users, sites, tanks and their readings, kept in memory
// and seeded from seed.json. Figures (volume, zone) are computed here from a tank's shape, capacity and zone limits.
using System.Text.Json;

namespace RendaNix.Server;

public partial class Store
{
    public List<Client> Clients { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Site> Sites { get; set; } = new();
    public List<Tank> Tanks { get; set; } = new();
    /// <summary>Phone carriers and their mail-to-text gateways (for a PIN sent by text).</summary>
    public List<Carrier> Carriers { get; set; } = new();

    public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path),
        new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });

    public User User(string name) => name == null ? null : Users.Find(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
    /// <summary>The user whose name and password these are, if active; else null.</summary>
    public User Login(string name, string password) => User(name) is { Active: true } u && u.Password == password ? u : null;
    public Site Site(string siteID) => Sites.Find(s => s.SiteID == siteID);
    public IEnumerable<Tank> TanksOf(User u) => Tanks.Where(t => u.Tanks.Contains(t.TankID)).OrderBy(t => t.TankID);
}

public partial class Client
{
    public int ClientID { get; set; }
    public string Name { get; set; }
}

public partial class User
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public string ContactName { get; set; }
    public string ContactEMail { get; set; }
    public string ContactCellPhoneNumber { get; set; }
    public string UserRoll { get; set; }
    public bool Active { get; set; } = true;
    public int ClientID { get; set; }
    /// <summary>Permission (task) codes: 100 home grid, 105 edit own details, 700/710/720 user management, 5000-5003 remote-contactor role, ...</summary>
    public List<int> Permissions { get; set; } = new();
    /// <summary>The TankIDs this user may see.</summary>
    public List<string> Tanks { get; set; } = new();
    /// <summary>Password reset: the PIN last sent, and whether it has been entered correctly.</summary>
    public string Pin { get; set; }
    public bool PinVerified { get; set; }
}

public partial class Site
{
    /// <summary>ClientID and a 4-digit site number, e.g. "10010001".</summary>
    public string SiteID { get; set; }
    public int ClientID { get; set; }
    public string Name { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    /// <summary>When a ping (a request that the site's device report now) was asked for and not yet answered.</summary>
    public DateTime? PingRequested { get; set; }
}

public partial class Tank
{
    /// <summary>SiteID and a 2-digit tank number, e.g. "1001000101".</summary>
    public string TankID { get; set; }
    public string SiteID { get; set; }
    public string Name { get; set; }
    public string ProductName { get; set; }
    public string Units { get; set; } = "Gallons";
    /// <summary>"Vertical" (volume grows evenly with the level) or "Horizontal" (a cylinder on its side).</summary>
    public string Shape { get; set; } = "Vertical";
    public double HeightInches { get; set; }
    public double CapacityGallons { get; set; }
    /// <summary>Zone limits in gallons.</summary>
    public double MaxFillGallons { get; set; }
    public double FullGallons { get; set; }
    public double LowGallons { get; set; }
    public double CriticalGallons { get; set; }
    public double HeelGallons { get; set; }
    public List<Reading> Readings { get; set; } = new();

    public string Number => TankID[^2..];
    public Reading Latest => Readings.MaxBy(r => r.Time);

    /// <summary>Gallons held at a level of so many inches.</summary>
    public double Volume(double inches)
    {
        double f = HeightInches > 0 ? Math.Clamp(inches / HeightInches, 0, 1) : 0;
        if (Shape == "Horizontal")
        {
            double a = Math.Acos(1 - 2 * f);
            f = (a - Math.Sin(a) * Math.Cos(a)) / Math.PI;
        }
        return CapacityGallons * f;
    }

    public string Zone(double gallons) => gallons <= CriticalGallons ? "Critical" : gallons <= LowGallons ? "Low" : gallons >= FullGallons ? "High" : "OK";
}

public class Reading
{
    public DateTime Time { get; set; }
    public double Inches { get; set; }
}

public class Carrier
{
    public string Name { get; set; }
    public string Gateway { get; set; }
}
