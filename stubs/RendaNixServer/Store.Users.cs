// Stands in for the backend web service's user records beyond sign-in: first and last name (kept as the contact name),
// the text-message gateway of the cell carrier, the site-ping preference, the last sign-in, and tank access as wildcards
// "client-site-tank" ("*" or left off: all), from which the TankIDs the user sees (User.Tanks) are computed.
using System.Text.RegularExpressions;

namespace RendaNix.Server;

public partial class Store
{
    public IEnumerable<User> UsersOf(int clientID) => Users.Where(u => u.ClientID == clientID);

    /// <summary>Adds a user with the permission codes that go with the role; false if the name is empty or taken.</summary>
    public bool AddUser(User u)
    {
        if (string.IsNullOrWhiteSpace(u.UserName) || u.UserName.Contains(' ') || User(u.UserName) != null) return false;
        u.Permissions = RolePermissions(u.UserRoll);
        Users.Add(u);
        return true;
    }

    /// <summary>A role's permission codes, after the roles the add-user page describes: a Guest views data and edits
    /// their own details (100, 105); a Manager also assigns tank access (710) and permissions (720); an Admin also manages users (700).</summary>
    static List<int> RolePermissions(string role) => role switch
    {
        "Admin" => new() { 100, 105, 700, 710, 720 },
        "Manager" => new() { 100, 105, 710, 720 },
        _ => new() { 100, 105 },
    };

    /// <summary>Sets a user's tank wildcards and the tanks they open to the user.</summary>
    public void SetWildCards(User u, List<string> cards)
    {
        u.TankWildCards = cards;
        u.Tanks = Tanks.Where(t => cards.Any(c => TankWildCard.Matches(c, t.TankID))).Select(t => t.TankID).ToList();
    }
}

public partial class User
{
    public string FirstName => ContactName?.Split(' ', 2)[0] ?? "";
    public string LastName => ContactName?.Split(' ', 2).ElementAtOrDefault(1) ?? "";
    public void SetName(string first, string last) => ContactName = (first?.Trim() + " " + last?.Trim()).Trim();
    /// <summary>The mail-to-text gateway of the user's cell carrier.</summary>
    public string CellGateway { get; set; }
    public bool SitePing { get; set; }
    public DateTime? LastLogOn { get; set; }
    /// <summary>Tank access as set by wildcards; null until set, then one wildcard a tank of User.Tanks stands for it.</summary>
    public List<string> TankWildCards { get; set; }

    public List<string> WildCards() => TankWildCards ?? Tanks.Select(id => $"{id[..^6]}-{id[^6..^2]}-{id[^2..]}").ToList();
}

static class TankWildCard
{
    static readonly Regex Card = new(@"^(\d+)(-(\*|\d{4}))?(-(\*|\d{2}))?$");

    /// <summary>A well-formed wildcard: client, then site (4 digits or *), then tank (2 digits or *); site and tank may be left off.</summary>
    public static bool Valid(string card, int clientID) => Card.Match(card ?? "") is { Success: true } m && m.Groups[1].Value == clientID.ToString();

    /// <summary>Whether a wildcard opens a tank (TankID: client, 4-digit site, 2-digit tank).</summary>
    public static bool Matches(string card, string tankID)
    {
        var m = Card.Match(card);
        return m.Success && m.Groups[1].Value == tankID[..^6] && Part(m.Groups[3], tankID[^6..^2]) && Part(m.Groups[5], tankID[^2..]);
    }

    static bool Part(Group g, string value) => !g.Success || g.Value == "*" || g.Value == value;
}
