// Stands in for the backend web service: the signed-in user's own contact details, read and updated
// (LoginAPI.aspx), computed from the Store.
namespace RendaNix.Server;

static class AccountApi
{
    /// <summary>The user's contact details with the password; an empty body for wrong credentials.</summary>
    [Api("LoginAPI.aspx", "00")]
    static object Details(Req r) => r.S.Login(r["username"], r["password"]) is { } u ? LoginApi.UserInfo(u, "00", withPassword: true) : "";

    /// <summary>Saves the user's name, phone, mail address and (when one is given) password; needs permission 105.
    /// The role is not the user's to change.</summary>
    [Api("LoginAPI.aspx", "Update")]
    static object Update(Req r)
    {
        var u = r.S.Login(r["username"], r["password"]);
        if (u == null) return "";
        if (!u.Permissions.Contains(105)) return 403;
        (u.ContactName, u.ContactCellPhoneNumber, u.ContactEMail) = (r["ContactName"], r["ContactCellPhoneNumber"], r["ContactEMail"]);
        if (!string.IsNullOrEmpty(r["UserPassword"])) u.Password = r["UserPassword"];
        return LoginApi.UserInfo(u, "Update", withPassword: true);
    }
}
