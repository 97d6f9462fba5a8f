// Stands in for the backend web service: answers the app's http://<name>.example/*.aspx requests, sent to it as
// an http proxy (absolute-form request lines), from an in-memory Store seeded from seed.json.
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace RendaNix.Server;

/// <summary>Marks a handler of one page (path) and request code (code, Code, RequestCode, "Request code" or RequestType; "" for none).</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ApiAttribute(string path, string code = "") : Attribute
{
    public string Key => (path + "/" + code).ToLowerInvariant();
}

/// <summary>One request: its query values (names without regard to case), the store and the server's log.</summary>
public class Req(IQueryCollection query, Store store, Action<string> log)
{
    public Store S => store;
    public Action<string> Log => log;
    public string this[string name] => query.TryGetValue(name, out var v) ? v.ToString() : null;
    public User User => S.User(this["username"]);
}

public sealed class BackendServer : IDisposable
{
    static readonly Dictionary<string, Func<Req, object>> Handlers = typeof(BackendServer).Assembly.GetTypes()
        .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .SelectMany(m => m.GetCustomAttributes<ApiAttribute>().Select(a => (a.Key, m)))
        .ToDictionary(x => x.Key, x => x.m.CreateDelegate<Func<Req, object>>());

    WebApplication app;
    public Store Store { get; }
    public int Port { get; private set; }
    public Uri ProxyUri => new($"http://127.0.0.1:{Port}");
    /// <summary>Where mail, text messages and pings "sent" by the service are written (the console by default).</summary>
    public Action<string> Log { get; set; } = Console.WriteLine;
    /// <summary>When not 0, every request is answered with this status and no body (a server error).</summary>
    public int FailStatus { get; set; }

    BackendServer(Store store) => Store = store;

    /// <summary>Starts listening on 127.0.0.1:port (0: any free port, see Port), with a store read from seedPath (default: seed.json beside the assembly).</summary>
    public static BackendServer Start(int port = 0, string seedPath = null)
    {
        var s = new BackendServer(Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var b = WebApplication.CreateEmptyBuilder(new());
        b.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        s.app = b.Build();
        s.app.Run(s.Handle);
        s.app.StartAsync().GetAwaiter().GetResult();
        s.Port = new Uri(s.app.Urls.First()).Port;
        return s;
    }

    public void Stop() => app.StopAsync().GetAwaiter().GetResult();
    public void Dispose() { Stop(); ((IDisposable)app).Dispose(); }

    async Task Handle(HttpContext c)
    {
        if (FailStatus != 0) { c.Response.StatusCode = FailStatus; return; }
        var q = c.Request.Query;
        string code = new[] { "code", "RequestCode", "Request code", "RequestType" }.Select(n => q[n].FirstOrDefault()).FirstOrDefault(v => v != null) ?? "";
        string key = (c.Request.Path.Value.TrimStart('/') + "/" + code).ToLowerInvariant();
        object res = null;
        if (c.Request.Host.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase) && Handlers.TryGetValue(key, out var h))
            lock (Store) res = h(new Req(q, Store, Log));
        switch (res)
        {
            case null: c.Response.StatusCode = 404; break;
            case int status: c.Response.StatusCode = status; break;
            case XElement x: c.Response.ContentType = "text/xml; charset=utf-8"; await c.Response.WriteAsync(x.ToString()); break;
            case string text: c.Response.ContentType = "text/plain; charset=utf-8"; await c.Response.WriteAsync(text); break;
            default: c.Response.ContentType = "application/json; charset=utf-8"; await c.Response.WriteAsync(JsonSerializer.Serialize(res)); break;
        }
    }

    /// <summary>RendaNixServer [port] [seed.json]: serves until stopped; point http_proxy at http://127.0.0.1:port.</summary>
    public static void Main(string[] args)
    {
        using var s = Start(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : null);
        s.Log($"Backend stand-in listening on {s.ProxyUri} (use it as http_proxy). Ctrl+C stops it.");
        s.app.WaitForShutdown();
    }
}
