// Stand-in for 1C:Enterprise bases published on the web (buh2012) and for the 1C service
// manager. Each base lives at its own path, keeps its status model ("write mode") and three
// accounting flags, and answers in the shape {"response":{"props":{"#v":[...],"v":[...]}}}.
// A session is opened at <base>/e1cib/login by login and password (Basic) or by a client
// certificate whose subject names a known user, and is kept in the "ibsession" cookie.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Umbar.Stubs;

public class OneCServer
{
    public class User
    {
        public string Name { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class Base
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public List<string> Users { get; set; }
        public bool WriteMode { get; set; }
        public Dictionary<string, bool> Accounting { get; set; }
        public string Employees { get; set; }
    }

    class Data
    {
        public List<User> Users { get; set; }
        public string ServiceManager { get; set; }
        public List<Base> Bases { get; set; }
    }

    readonly Data data;
    readonly string dataFolder;
    readonly ConcurrentDictionary<string, (string basePath, User user)> sessions = new();

    public OneCServer(string dataFolder)
    {
        this.dataFolder = dataFolder;
        data = StubHost.Load<Data>(dataFolder, "onec.json");
    }

    public Base FindBase(string path) => data.Bases.FirstOrDefault(b => b.Path == path);

    public int OpenSessions => sessions.Count;

    public void Map(WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            string path = context.Request.Path.Value ?? "";
            int at = path.IndexOf("/e1cib/", StringComparison.Ordinal);
            if (at < 0) { await next(); return; }
            string basePath = path[..at];
            string call = path[(at + "/e1cib/".Length)..];
            bool isManager = basePath == data.ServiceManager;
            Base target = FindBase(basePath);
            if (target == null && !isManager)
            {
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync("Информационная база не найдена");
                return;
            }
            if (call == "login")
            {
                await Login(context, basePath, target, isManager);
                return;
            }
            if (!context.Request.Cookies.TryGetValue("ibsession", out string id) || !sessions.TryGetValue(id, out var session) || session.basePath != basePath)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync("Сеанс отсутствует или завершен");
                return;
            }
            if (call == "logout")
            {
                sessions.TryRemove(id, out _);
                await Answer(context, new[] { "true" });
                return;
            }
            if (isManager && call == "data/bases" && context.Request.Method == "GET")
            {
                string root = $"{context.Request.Scheme}://{context.Request.Host}";
                var rows = data.Bases.Where(b => b.Users.Contains(session.user.Login) && (b.Kind == "BGU" || b.Kind == "ZKGU"))
                    .Select(b => new[] { b.Name, b.Kind, root + b.Path }).ToArray();
                await Answer(context, Array.Empty<string>(), rows);
                return;
            }
            if (target != null)
            {
                string value = null;
                if (context.Request.Method == "POST")
                {
                    var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                    value = body?["#v"]?[0]?.GetValue<string>();
                    if (!bool.TryParse(value, out _))
                    {
                        context.Response.StatusCode = 400;
                        await context.Response.WriteAsync("Ожидается значение Истина или Ложь");
                        return;
                    }
                }
                lock (target)
                {
                    if (call == "data/writemode")
                    {
                        if (value != null) target.WriteMode = bool.Parse(value);
                        value = target.WriteMode.ToString().ToLower();
                    }
                    else if (call.StartsWith("data/accounting/") && target.Accounting.ContainsKey(call["data/accounting/".Length..]))
                    {
                        string name = call["data/accounting/".Length..];
                        if (value != null) target.Accounting[name] = bool.Parse(value);
                        value = target.Accounting[name].ToString().ToLower();
                    }
                    else if (call == "data/employees" && target.Employees != null && value == null)
                    {
                        string table = File.ReadAllText(System.IO.Path.Combine(dataFolder, target.Employees));
                        value = new System.Xml.Linq.XElement("report", new System.Xml.Linq.XElement("table", table)).ToString();
                    }
                    else value = null;
                }
                if (value != null)
                {
                    await Answer(context, new[] { value });
                    return;
                }
            }
            context.Response.StatusCode = 404;
            await context.Response.WriteAsync("Метод не найден");
        });
    }

    async Task Login(HttpContext context, string basePath, Base target, bool isManager)
    {
        User user = null;
        string header = context.Request.Headers.Authorization.ToString();
        if (header.StartsWith("Basic "))
        {
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
            user = data.Users.FirstOrDefault(u => u.Login == pair[0] && pair.Length == 2 && u.Password == pair[1]);
        }
        else
        {
            var certificate = await context.Connection.GetClientCertificateAsync();
            if (certificate != null && certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter)
            {
                string name = certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
                user = data.Users.FirstOrDefault(u => u.Name == name);
            }
        }
        if (user == null || (!isManager && !target.Users.Contains(user.Login)))
        {
            context.Response.StatusCode = 401;
            await context.Response.WriteAsync("Идентификация пользователя не выполнена");
            return;
        }
        string id = Guid.NewGuid().ToString("N");
        sessions[id] = (basePath, user);
        context.Response.Cookies.Append("ibsession", id, new CookieOptions { Path = basePath, HttpOnly = true });
        await Answer(context, new[] { id });
    }

    static Task Answer(HttpContext context, string[] values, string[][] rows = null)
    {
        var props = new Dictionary<string, object> { ["#v"] = values };
        if (rows != null) props["v"] = rows;
        context.Response.ContentType = "application/json; charset=utf-8";
        return context.Response.WriteAsync(JsonSerializer.Serialize(new { response = new { props } }));
    }
}
