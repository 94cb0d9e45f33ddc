// A stand-in for the vendor's backend, which can't be had here. It answers the calls that the
// client's src/Global/Communication.cs makes, from the query string and from backend.json (what an
// operator would set: the newest version, a notice, the servers). Accounts, sign-up codes, sessions,
// V2Ray activities and support messages live in memory only. It runs no VPN server, sends no e-mail
// (a sign-up code is printed on this console) and takes no payment: every account is unpaid.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var file = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "backend.json")))!;
var latest = (string)file["version"]!;
var notice = file["notice"];
var servers = file["servers"]!.AsArray().Select(s => s!).ToList();

var accounts = new List<Account>();
var codes = new Dictionary<string, Code>();          // user name -> the code sent for it
var activities = new Dictionary<string, string>();   // V2Ray activity id -> user name
var messages = new List<string>();
var gate = new object();
var block = new byte[1 << 20];

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://localhost:8000");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning); // keep the printed codes in sight
var app = builder.Build();

const string Api = "users/client/api/";

string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
string Str(JsonNode server, string key) => (string)server[key]!;
object Status(int status) => new { status };
object Ok(object data) => new { status = 200, data };
Account? Find(HttpContext c, string nameKey, string passwordKey) =>
    accounts.Find(a => a.Name == Q(c, nameKey) && a.Password == Q(c, passwordKey));
Account? User(HttpContext c) => Find(c, "username", "password");

object AccountData(Account a, HttpContext c)
{
    var data = new Dictionary<string, object?>
    {
        ["id"] = a.Id,
        ["hmail"] = a.Email,
        ["hyid"] = 1, // free: nothing here makes an account paid
        ["lastdate"] = a.LastDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        ["outdate"] = 0,
        ["indate"] = 0,
        ["toutdate"] = 0,
        ["tindate"] = 0,
        ["userip"] = c.Connection.RemoteIpAddress?.ToString(),
        ["token"] = a.Token,
    };
    if (notice != null) data["notice"] = notice;
    return data;
}

void Post(string path, Func<HttpContext, object> answer) =>
    app.MapPost("/" + path, (HttpContext c) => { lock (gate) return Results.Json(answer(c)); });

Post(Api + "checkversion.php", c =>
    Version.TryParse(Q(c, "version"), out var asked) && Version.Parse(latest) > asked
        ? Ok(new { version = latest }) : Status(403));

Post(Api + "sendcode.php", c =>
{
    string name = Q(c, "name"), email = Q(c, "email");
    if (accounts.Exists(a => a.Name == name)) return Status(405);
    if (accounts.Exists(a => a.Email == email)) return Status(404);
    var code = new Code(email, RandomNumberGenerator.GetInt32(1000000).ToString("D6"), DateTime.Now);
    codes[name] = code;
    Console.WriteLine($"Sign-up code for {name} <{email}>: {code.Value}");
    return Status(200);
});

Post(Api + "checkcode.php", c =>
{
    if (!codes.TryGetValue(Q(c, "name"), out var code) || code.Value != Q(c, "code")) return Status(401);
    if (DateTime.Now - code.Sent > TimeSpan.FromMinutes(10)) return Status(405);
    code.Checked = true;
    return Status(200);
});

Post(Api + "register.php", c =>
{
    string name = Q(c, "name"), email = Q(c, "email");
    if (!codes.TryGetValue(name, out var code) || !code.Checked || code.Email != email
        || accounts.Exists(a => a.Name == name || a.Email == email))
        return Status(401);
    codes.Remove(name);
    var account = new Account
    {
        Id = accounts.Count + 1,
        Name = name,
        Email = email,
        Password = Q(c, "pwd"),
        LastDate = DateTime.Now,
        Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
    };
    accounts.Add(account);
    return Ok(AccountData(account, c));
});

Post(Api + "login.php", c => Find(c, "name", "pwd") is { } a ? Ok(AccountData(a, c)) : Status(401));
Post(Api + "checkuser.php", c => User(c) is { } a ? Ok(AccountData(a, c)) : Status(401));
Post(Api + "allservers.php", c => User(c) != null ? Ok(servers) : Status(401));
Post(Api + "emservers.php", c => User(c) != null
    ? Ok(servers.Where(s => Str(s, "protocol") is "OpenVPN" or "IKEV2").ToList()) : Status(401));

Post(Api + "checkserver1.php", c =>
{
    string address = Q(c, "address"), optimal = Q(c, "optimize_server");
    var server = address != ""
        ? servers.Find(s => Str(s, "ip") == address && Str(s, "protocol") == Q(c, "protocol"))
        : servers.Find(s => optimal != "" && Str(s, "ip") == optimal) ?? servers.Find(s => (int)s["is_auto"]! == 1);
    var account = User(c);
    int status = account == null ? 401
        : DateTime.Now > account.LastDate ? 404
        : account.Session != null ? 402 : 200;
    if (status == 200) account!.Session = (int?)server?["id"];
    return new { status, server };
});

Post(Api + "checkconnected.php", c =>
    User(c) is { Session: int line } ? new { status = 888, line_id = line } : Status(666));

foreach (var path in new[] { "disconnect.php", "turnoff.php" })
    Post(Api + path, c =>
    {
        if (User(c) is not { } a) return Status(401);
        a.Session = null;
        return Status(200);
    });

Post("users/admin/vpnuser/vpn_off.php", c =>
{
    var account = accounts.Find(a => a.Id.ToString() == Q(c, "id"));
    if (account != null) account.Session = null;
    return Status(200);
});

Post(Api + "reportserver.php", c =>
{
    Console.WriteLine($"Report from {Q(c, "username")}: {Q(c, "server_name")} {Q(c, "server_ip")} "
        + $"{Q(c, "server_protocol")} (app {Q(c, "app_version")}, system {Q(c, "system_version")})");
    return Status(200);
});

Post(Api + "notice.php", c =>
{
    var message = $"Support message from user {Q(c, "user_id")}: {Q(c, "content")}";
    messages.Add(message);
    Console.WriteLine(message);
    return Status(200);
});

Post(Api + "v2ray_add.php", c =>
{
    if (User(c) is not { } a) return Status(401);
    var id = Guid.NewGuid().ToString("N");
    activities[id] = a.Name;
    return Ok(id);
});

Post(Api + "v2ray_check.php", c =>
    activities.TryGetValue(Q(c, "actid"), out var name) && name == Q(c, "username") ? Status(200) : Status(401));

Post(Api + "v2ray_disconnect.php", c =>
{
    if (activities.TryGetValue(Q(c, "actid"), out var name) && name == Q(c, "username"))
        activities.Remove(Q(c, "actid"));
    return Status(200);
});

// The server list's speed test downloads http://<server ip>:8000/.
app.MapGet("/", () => Results.Bytes(block, "application/octet-stream"));

app.Run();

class Account
{
    public int Id;
    public string Name = "", Email = "", Password = "", Token = "";
    public DateTime LastDate; // paid until
    public int? Session;      // the server of the open session
}

record Code(string Email, string Value, DateTime Sent)
{
    public bool Checked;
}
