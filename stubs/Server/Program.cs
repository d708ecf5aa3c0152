// Stand-in for the rental office's server: serves the default host and the office paths, keeps its state in memory.
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class User
{
    public int Id; public string Phone; public List<string> Tokens = new(); public List<string> PushTokens = new();
    public JObject Settings = JObject.Parse("{\"Nonifications\":{\"Notification_ALL\":true,\"Notification_PERSONAL\":true,\"Notification_ROOM\":true}}");
    public List<JObject> Cart = new(), Orders = new(), Bookings = new(), Visits = new(), Rooms = new(), Comments = new(), Notes = new();
    public HashSet<long> Delivered = new(), Blocked = new();
    public JToken Answers, Personal;
}

public static partial class Server
{
    static JObject D;
    static int Port = 5080;
    static readonly object L = new();
    static readonly Dictionary<string, User> Users = new(), Tokens = new();
    static readonly Dictionary<string, (string Code, DateTime At)> Codes = new();
    static readonly Dictionary<string, Dictionary<string, int>> Rates = new();
    static readonly List<JObject> Notes = new(); // notifications for everybody
    static long NextId = 1000;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Random Rnd = new();
    const int Page = 20;

    // per request
    static Dictionary<string, string> F;
    static List<string> Vals;
    static int RouteAt;
    static User U;
    static string Via; // the address the request came to
    static readonly List<(string Path, string Answer)> Fails = new(); // answers queued by /admin/fail

    public static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--port") Port = int.Parse(args[i + 1]);
        D = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        // Each office in data.json is rewritten to point at this same listener without SSL. So
        // every office the app picks is served by this one process, not by a host of its own.
        foreach (var o in D["Offices"]) { o["Host"] = $"127.0.0.1:{Port}"; o["SSL"] = false; }
        StoreRoutes();
        foreach (JObject n in D["Notifications"]) Notify(null, (string)n["Title"], (string)n["Text"], (string)n["TargetType"], null, (DateTime)n["DateCreate"]);
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{Port}/");
        http.Prefixes.Add($"http://localhost:{Port}/"); // the address an office is moved to by /admin/move
        http.Start();
        Console.WriteLine($"Server listening on http://127.0.0.1:{Port}/");
        while (true)
        {
            var ctx = http.GetContext();
            Task.Run(() => Handle(ctx));
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        int status = 200; string body, type = "application/json; charset=utf-8";
        try
        {
            string path = ctx.Request.Url.AbsolutePath, text;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
            var form = new List<KeyValuePair<string, string>>();
            foreach (var p in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = p.IndexOf('=');
                form.Add(new(WebUtility.UrlDecode(eq < 0 ? p : p[..eq]), eq < 0 ? "" : WebUtility.UrlDecode(p[(eq + 1)..])));
            }
            lock (L)
            {
                F = new(); foreach (var kv in form) F.TryAdd(kv.Key, kv.Value);
                Via = ctx.Request.Url.Authority;
                Vals = form.Select(kv => kv.Value).ToList();
                int at = path.IndexOf("/MobileAPP/", StringComparison.OrdinalIgnoreCase);
                if (at >= 0) body = Office(path[(at + 11)..].Trim('/'), ctx.Request.Headers["x-user-token"] ?? "", ctx.Request.Headers["x-device-uuid"] ?? "", ref status);
                else if (path.StartsWith("/admin/")) body = Admin(path[7..]);
                else if (path.StartsWith("/pay/")) { type = "text/html; charset=utf-8"; body = PayPage(path[5..]); }
                else { status = 404; body = "{}"; }
            }
        }
        catch (Exception e) { Console.WriteLine("ERROR " + e); body = Env(1, "Ошибка сервера: " + e.Message, null); }
        try
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status; ctx.Response.ContentType = type;
            ctx.Response.OutputStream.Write(bytes); ctx.Response.Close();
        }
        catch { }
    }

    // ---------- envelope and small helpers ----------
    static string Env(int error, string message, JToken data) =>
        new JObject { ["error"] = error, ["message"] = message, ["cmd"] = 0, ["data"] = data }.ToString(Formatting.None);
    static string Ok(JToken data) => Env(0, null, data);
    static string Err(string message) => Env(1, message, null);
    /// a string result: a JSON string that holds a JSON string literal
    static JToken Str(string s) => JsonConvert.SerializeObject(s);
    static JObject RR(JToken data, int error = 0, string description = null, bool toast = false) =>
        new() { ["Error"] = error, ["Description"] = description, ["IsToast"] = toast, ["Data"] = data };
    static string Dt(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);
    static string Arg(string name) => F.TryGetValue(name, out var v) ? v : null;
    /// k-th value after the route (positional request objects: Item2.. or the values after the route field)
    static string P(int k) => Arg("Item" + (k + 1)) ?? (RouteAt >= 0 && RouteAt + k < Vals.Count ? Vals[RouteAt + k] : null);
    static int Int(string s, int d = 0) => int.TryParse(s, NumberStyles.Integer, Inv, out var v) ? v : d;
    static long Long(string s) => long.TryParse(s, NumberStyles.Integer, Inv, out var v) ? v : 0;
    static decimal Dec(string s) => decimal.TryParse((s ?? "").Replace(',', '.').Replace(" ", ""), NumberStyles.Number, Inv, out var v) ? v : 0;
    static DateTime Date(string s) => DateTime.TryParse(s, Inv, DateTimeStyles.None, out var v) ? v : DateTime.MinValue;
    static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
    static string Money(decimal v) => v.ToString("#,0.00", new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalSeparator = "," }) + " ₽";
    static JArray Page20(IEnumerable<JToken> items, int offset) => new(items.Skip(Math.Max(0, offset)).Take(Page));
    static JObject ById(string list, long id) => D[list].Children<JObject>().FirstOrDefault(x => (long)x["Id"] == id);
    static JObject Clone(string key) => (JObject)D[key].DeepClone();
    static JObject TextRow(string name, string value) => new() { ["Name"] = name, ["Value"] = value };
    static JObject Stack(params JObject[] rows) => new() { ["StackProperties"] = null, ["Items"] = new JArray(
        new JObject { ["Type"] = "TextItem", ["Render"] = "TableView", ["Model"] = new JObject { ["Obj"] = new JArray(rows) } }) };

    // ---------- notifications ----------
    static JObject Notify(User u, string title, string text, string target, string redirect, DateTime? at = null)
    {
        var n = new JObject
        {
            ["Id"] = ++NextId, ["Office"] = (string)D["Home"]["OfficeName"], ["Type"] = "INFO", ["TargetType"] = target ?? "PERSONAL",
            ["DateCreate"] = Dt(at ?? DateTime.Now), ["Title"] = title ?? "", ["Text"] = text ?? "", ["Importance"] = 0,
            ["Items"] = new JArray(redirect == null ? Array.Empty<JObject>() : new[] { TextRow("UrlRedirect", "Подробнее " + redirect) })
        };
        (u == null ? Notes : u.Notes).Add(n);
        return n;
    }
    static IEnumerable<JObject> NotesOf(User u) => Notes.Concat(u.Notes).OrderByDescending(n => (DateTime)n["DateCreate"]).ThenByDescending(n => (long)n["Id"]);

    // ---------- users ----------
    static User UserByPhone(string phone, bool create)
    {
        var key = phone.StartsWith("device:") ? phone : Digits(phone);
        if (!Users.TryGetValue(key, out var u) && create)
        {
            Users[key] = u = new User { Id = (int)++NextId, Phone = "+" + key };
            foreach (var n in Notes) u.Delivered.Add((long)n["Id"]); // only what comes after sign-up is pushed
        }
        return u;
    }
    static string SignIn(User u)
    {
        var t = Guid.NewGuid().ToString("N");
        u.Tokens.Add(t); Tokens[t] = u;
        Console.WriteLine($"SIGNED IN {u.Phone} token {t}");
        return t;
    }
    static string SendCode(string phone)
    {
        var key = Digits(phone);
        var code = Rnd.Next(1000, 10000).ToString(Inv);
        Codes[key] = (code, DateTime.Now);
        Console.WriteLine($"SMS +{key} code {code}");
        Console.Out.Flush();
        return code;
    }
    static bool CheckCode(string phone, string code)
    {
        var key = Digits(phone);
        if (!Codes.TryGetValue(key, out var c) || c.Code != Digits(code)) return false;
        Codes.Remove(key);
        return true;
    }

    // ---------- offices (default host) ----------
    static JObject Office(JObject o) => new()
    {
        ["Id"] = o["Id"], ["HostDisplayName"] = o["HostDisplayName"], ["Description"] = o["Description"], ["Icon"] = o["Icon"],
        ["SSL"] = o["SSL"], ["Host"] = o["Host"], ["Version"] = o["Version"], ["ApiKey"] = o["ApiKey"],
        ["IsDefault"] = false, ["IsOldVersion"] = o["IsOldVersion"]
    };
    static double Km(double la1, double lo1, double la2, double lo2)
    {
        double r = Math.PI / 180, a = Math.Pow(Math.Sin((la2 - la1) * r / 2), 2) + Math.Cos(la1 * r) * Math.Cos(la2 * r) * Math.Pow(Math.Sin((lo2 - lo1) * r / 2), 2);
        return 12742 * Math.Asin(Math.Sqrt(a));
    }

    static string Office(string uri, string token, string uuid, ref int status)
    {
        token = token.Trim();
        int fail = Fails.FindIndex(f => f.Path == "" || f.Path == uri || Vals.Contains(f.Path));
        if (fail >= 0) { var a = Fails[fail].Answer; Fails.RemoveAt(fail); return a; }
        switch (uri)
        {
            case "Host":
                var off = ById("Offices", Int(Arg("id")));
                return off == null ? Err("Офис не найден") : Ok(Office(off));
            case "Regions": return Ok(D["Regions"].DeepClone());
            case "Citys":
                int region = Vals.Select(v => Int(v, -1)).FirstOrDefault(v => v >= 0);
                return Ok(new JArray(D["Cities"].Where(c => (int)c["Region"] == region)));
            case "HostList":
                return Ok(new JArray(D["Offices"].Where(o => (int)o["City"] == Int(Arg("clubid"))).Select(o => Office((JObject)o))));
            case "HostListToLocation":
                {
                    double la = (double)Dec(Arg("lat")), lo = (double)Dec(Arg("lon"));
                    var near = D["Offices"].Select(o => (o, km: Km(la, lo, (double)o["Lat"], (double)o["Lon"]))).Where(x => x.km <= 100).OrderBy(x => x.km)
                        .Select(x => Office((JObject)x.o)).ToList();
                    return Ok(RR(new JArray(near), 0, near.Count == 0 ? "Рядом нет офисов" : null, true));
                }
            // ----- sign-up, new flow -----
            case "RegistrationPageModel": return Ok(Clone("Registration"));
            case "RegistrationPageModel_AuthHandlers":
                {
                    var h = Clone("AuthHandler");
                    if (Codes.TryGetValue(Digits(Arg("phone")), out var c))
                    {
                        var left = TimeSpan.FromSeconds(60) - (DateTime.Now - c.At);
                        if (left > TimeSpan.Zero) h["ActionInfo"]["TimeWait"] = TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds)).ToString(@"hh\:mm\:ss");
                    }
                    return Ok(RR(new JArray(h)));
                }
            case "AuthOneV2":
                {
                    var phone = (Arg("phone") ?? "").Trim();
                    if (Digits(phone).Length != 11) return Ok(RR(null, 1, "Неверный номер телефона", true));
                    SendCode(phone);
                    return Ok(RR(Str("wait " + phone)));
                }
            case "AuthTwoV2":
                {
                    var phone = (Arg("token") ?? "").Replace("wait", "").Trim();
                    if (!CheckCode(phone, Arg("code"))) return Ok(RR(null, 1, "Неверный код", true));
                    return Ok(RR(Str(SignIn(UserByPhone(phone, true)))));
                }
            // ----- sign-up, old flow -----
            case "PrivacyPolicy": return Ok(RR(Clone("PrivacyPolicy")));
            case "AuthOne":
                {
                    var phone = (Arg("phone") ?? "").Trim();
                    if (Digits(phone).Length != 11) return Err("Неверный номер телефона");
                    SendCode(phone);
                    return Ok(Str("wait " + phone));
                }
            case "AuthTwo":
                if (!CheckCode(Arg("phone"), Arg("code"))) return Err("Неверный код");
                return Ok(Str(SignIn(UserByPhone(Arg("phone"), true))));
            case "FCMUpdateDeviceToken":
                if (Tokens.TryGetValue(token, out var fu) && !fu.PushTokens.Contains(Arg("Token") ?? "")) fu.PushTokens.Add(Arg("Token") ?? "");
                Console.WriteLine($"FCM {fu?.Phone} token {Arg("Token")}");
                return fu == null ? Err("Пользователь не найден") : Ok("true");
        }
        // ----- everything else needs the user -----
        if (token == "" || token.StartsWith("wait"))
        {
            if (!Users.TryGetValue("device:" + uuid, out U)) { U = UserByPhone("device:" + uuid, true); U.Phone = ""; }
        }
        else if (!Tokens.TryGetValue(token, out U)) { status = 200; return Env(401, "Требуется повторная регистрация", null); }
        if (Arg("Method") == "SubmitCommand") return SubmitCommand(JObject.Parse(Arg("Json") ?? "{}"));
        if (uri != "Model") return Err("Неизвестный адрес " + uri);
        RouteAt = Vals.FindIndex(v => Routes.ContainsKey(v));
        string route = RouteAt >= 0 ? Vals[RouteAt] : Vals.FirstOrDefault(v => v.EndsWith(".Departaments"));
        if (route == null) return Err("Неизвестный метод");
        if (RouteAt < 0) { RouteAt = Vals.IndexOf(route); return Ok(Departaments(route.StartsWith("ROOM") ? "room" : route.StartsWith("Visit") ? "visit" : route.StartsWith("Store") ? "store" : "services")); }
        return Routes[route]();
    }

    static JArray Departaments(string kind) => new(D["Departaments"].Where(d => (string)d["Kind"] == kind)
        .Select(d => new JObject { ["Id"] = d["Id"], ["Name"] = d["Name"], ["Icon"] = d["Icon"], ["IconProperties"] = null, ["LabelProperties"] = null }));

    // ---------- admin (for tests) ----------
    static string Admin(string what)
    {
        switch (what)
        {
            case "notify": // phone (empty = everybody), title, text, target (ALL/PERSONAL/ROOM), redirect
                {
                    User u = string.IsNullOrEmpty(Arg("phone")) ? null : UserByPhone(Arg("phone"), false);
                    if (u == null && !string.IsNullOrEmpty(Arg("phone"))) return Err("Нет такого пользователя");
                    var n = Notify(u, Arg("title"), Arg("text"), Arg("target") ?? (u == null ? "ALL" : "PERSONAL"), Arg("redirect"));
                    return Ok(new JObject { ["Id"] = n["Id"] });
                }
            case "move": // id, host (default localhost:<port>)
                {
                    var o = ById("Offices", Int(Arg("id")));
                    if (o == null) return Err("Офис не найден");
                    o["Host"] = Arg("host") ?? $"localhost:{Port}";
                    return Ok(Office(o));
                }
            case "data": // key, json: merged into what the office serves (objects by field, lists appended)
                ((JContainer)D[Arg("key")]).Merge(JToken.Parse(Arg("json") ?? "{}"));
                return Ok(null);
            case "fail": // error, message, data, path (office path or Model route; none = any): the next such request gets this answer
                Fails.Add((Arg("path") ?? "", Env(Int(Arg("error")), Arg("message"), Arg("data"))));
                return Ok(null);
            case "revoke": // phone: the user's tokens stop being valid (the office signed the user out)
                {
                    var u = UserByPhone(Arg("phone") ?? "", false);
                    if (u == null) return Err("Нет такого пользователя");
                    foreach (var t in u.Tokens) Tokens.Remove(t);
                    u.Tokens.Clear();
                    return Ok(null);
                }
            case "state":
                return Ok(JObject.FromObject(new { Users, Notes, Rates }));
        }
        return Err("Неизвестная команда");
    }

    /// <summary>
    /// No payment is ever taken here. Every order page reports the payment service as unavailable
    /// and links to /pay/exit, which reports the payment as not made.
    /// </summary>
    static string PayPage(string id) => id == "exit"
        ? "<html><body><h1>Оплата не выполнена</h1><p>Вернитесь в приложение.</p></body></html>"
        : $"<html><body><h1>Оплата заказа №{WebUtility.HtmlEncode(id)}</h1><p>Платёжный сервис недоступен: заказ не оплачен.</p><a href=\"/pay/exit\">Вернуться в приложение</a></body></html>";
}
