// Stand-in for the Naumen Service Desk REST interface (/sd/services/rest). Users sign in with
// login and password and get an access key, which every other call must carry as accessKey.
// It serves the catalogue tree (services, routes, catalogues, components) from stubs/data,
// numbers and keeps the requests it is given with their files and comments, and closes and
// reopens them as their state allows (canClose, canResume).
using System.Collections.Concurrent;

namespace Umbar.Stubs;

public class NsdServer
{
    public class Item
    {
        public string Uuid { get; set; }
        public string Title { get; set; }
        public List<Item> Children { get; set; } = new();
    }

    public class User
    {
        public string Uuid { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string Post { get; set; }
        public string Email { get; set; }
        public List<string> Teams { get; set; }
    }

    public record StoredFile(string Uuid, string Title, string MimeType, byte[] Bytes);

    public class Comment
    {
        public string Uuid { get; set; }
        public string Author { get; set; }
        public string Text { get; set; }
        public DateTime Created { get; set; }
        public List<StoredFile> Files { get; set; } = new();
    }

    public class Request
    {
        public string Uuid { get; set; }
        public int Number { get; set; }
        public User Author { get; set; }
        public Item Service { get; set; }
        public Item Route { get; set; }
        public Item Catalog { get; set; }
        public Item Component { get; set; }
        public string Description { get; set; }
        public string Organization { get; set; }
        public string OrganizationDetails { get; set; }
        public string State { get; set; } = "registered";
        public DateTime Registered { get; set; } = DateTime.Now;
        public List<StoredFile> Files { get; set; } = new();
        public List<Comment> Comments { get; set; } = new();
        public bool CanClose => State != "closed";
        public bool CanResume => State == "closed";
    }

    class Data
    {
        public int FirstNumber { get; set; }
        public List<User> Users { get; set; }
        public List<Item> Services { get; set; }
    }

    readonly Data data;
    readonly ConcurrentDictionary<string, User> keys = new();
    readonly ConcurrentDictionary<string, StoredFile> files = new();
    int lastId;

    public List<Request> Requests { get; } = new();

    public NsdServer(string dataFolder)
    {
        data = StubHost.Load<Data>(dataFolder, "nsd.json");
        lastId = data.FirstNumber;
    }

    public void Map(WebApplication app)
    {
        var rest = app.MapGroup("/sd/services/rest");
        rest.MapPost("/login", async (HttpRequest http) =>
        {
            var form = await http.ReadFormAsync();
            var user = data.Users.FirstOrDefault(u => u.Login == form["login"] && u.Password == form["password"]);
            if (user == null) return Results.Text("Неверное имя пользователя или пароль", statusCode: 401);
            string key = Guid.NewGuid().ToString();
            keys[key] = user;
            return Results.Text(key);
        });
        rest.MapGet("/current-user", (HttpRequest http) => Signed(http, user => Results.Json(new
        {
            UUID = user.Uuid, title = user.Title, login = user.Login, post = user.Post, EMAILOUT = user.Email, metaClass = "employee",
            teams = user.Teams.Select(t => new { title = t })
        })));
        rest.MapGet("/portal/services", (HttpRequest http) => Signed(http, _ => Results.Json(data.Services.Select(Short))));
        rest.MapGet("/portal/routes", (HttpRequest http, string service) => Signed(http, _ =>
            Find(data.Services, service) is Item s ? Results.Json(new { routes = s.Children.Select(Short) }) : NotFound(service)));
        rest.MapGet("/portal/catalogs", (HttpRequest http, string service, string route) => Signed(http, _ =>
            Find(Find(data.Services, service)?.Children, route) is Item r ? Results.Json(r.Children.Select(Short)) : NotFound(route)));
        rest.MapGet("/portal/components", (HttpRequest http, string service, string route, string catalog) => Signed(http, _ =>
            Find(Find(Find(data.Services, service)?.Children, route)?.Children, catalog) is Item c
                ? Results.Json(new { uuid = c.Uuid, title = c.Title, components = c.Children.Select(Short) }) : NotFound(catalog)));
        rest.MapPost("/create-m2m/serviceCall", (HttpRequest http) => Signed(http, async user =>
        {
            var form = await http.ReadFormAsync();
            var service = Find(data.Services, form["service"]);
            var route = Find(service?.Children, form["route"]);
            var catalog = Find(route?.Children, form["catalog"]);
            var component = string.IsNullOrEmpty(form["component"]) ? null : Find(catalog?.Children, form["component"]);
            if (catalog == null || (!string.IsNullOrEmpty(form["component"]) && component == null))
                return Results.Text("Услуга, маршрут или каталог не найдены", statusCode: 400);
            if (string.IsNullOrWhiteSpace(form["text"]))
                return Results.Text("Не заполнено описание", statusCode: 400);
            Request request;
            lock (Requests)
            {
                int number = ++lastId;
                request = new Request
                {
                    Uuid = "serviceCall$" + number, Number = number, Author = user, Service = service, Route = route, Catalog = catalog,
                    Component = component, Description = form["text"], Organization = form["organization"], OrganizationDetails = form["organizationDetails"],
                    Files = Store(form.Files)
                };
                Requests.Add(request);
            }
            return Results.Json(new Dictionary<string, string> { ["UUID"] = request.Uuid, ["number"] = request.Number.ToString() });
        }));
        rest.MapGet("/portal/my-requests", (HttpRequest http) => Signed(http, user =>
        {
            lock (Requests)
                return Results.Json(Requests.Where(r => r.Author == user).Select(r => new
                {
                    uuid = r.Uuid, number = r.Number, title = $"{r.Number} {r.Organization}".Trim(), state = r.State, statetitle = StateTitle(r.State),
                    canClose = r.CanClose, canResume = r.CanResume, servicetitle = r.Service.Title, serviceuuid = r.Service.Uuid,
                    routetitle = r.Route.Title, routeuuid = r.Route.Uuid, descriptioninrtf = r.Description,
                    registrationdate = new DateTimeOffset(r.Registered).ToUnixTimeMilliseconds(), usernametitle = r.Author.Title,
                    contentfiles = r.Files.Select(FileJson)
                }).ToList());
        }));
        rest.MapGet("/portal/comments/{uuid}", (HttpRequest http, string uuid) => Signed(http, user =>
            Mine(user, uuid) is Request r
                ? Results.Json(r.Comments.Select(c => new { uuid = c.Uuid, text = c.Text, authortitle = c.Author, creationdate = c.Created.ToString("dd.MM.yyyy HH:mm"), sourceuuid = r.Uuid, files = c.Files.Select(FileJson) }))
                : NotFound(uuid)));
        rest.MapGet("/get-file/{uuid}", (HttpRequest http, string uuid) => Signed(http, _ =>
            files.TryGetValue(uuid, out var f) ? Results.Bytes(f.Bytes, f.MimeType, f.Title) : NotFound(uuid)));
        rest.MapPost("/portal/{operation}/{uuid}", (HttpRequest http, string operation, string uuid) => Signed(http, async user =>
        {
            var form = await http.ReadFormAsync();
            if (Mine(user, uuid) is not Request r) return NotFound(uuid);
            string text = form["text"];
            lock (r)
            {
                switch (operation)
                {
                    case "close" when r.CanClose:
                        r.State = "closed";
                        break;
                    case "reopen" when r.CanResume && !string.IsNullOrWhiteSpace(text):
                        r.State = "resumed";
                        r.Comments.Add(new Comment { Uuid = "comment$" + Interlocked.Increment(ref lastId), Author = user.Title, Text = text, Created = DateTime.Now });
                        break;
                    case "addcomments" when !string.IsNullOrWhiteSpace(text):
                        r.Comments.Add(new Comment { Uuid = "comment$" + Interlocked.Increment(ref lastId), Author = user.Title, Text = text, Created = DateTime.Now, Files = Store(form.Files) });
                        break;
                    default:
                        return Results.Text($"Операция {operation} недоступна для запроса в состоянии {r.State}", statusCode: 400);
                }
            }
            return Results.Json(new { UUID = r.Uuid, state = r.State });
        }));
    }

    IResult Signed(HttpRequest http, Func<User, IResult> action) =>
        keys.TryGetValue(http.Query["accessKey"].ToString(), out var user) ? action(user) : Results.Text("Неверный ключ доступа", statusCode: 401);

    async Task<IResult> Signed(HttpRequest http, Func<User, Task<IResult>> action) =>
        keys.TryGetValue(http.Query["accessKey"].ToString(), out var user) ? await action(user) : Results.Text("Неверный ключ доступа", statusCode: 401);

    Request Mine(User user, string uuid)
    {
        lock (Requests) return Requests.FirstOrDefault(r => r.Uuid == uuid && r.Author == user);
    }

    List<StoredFile> Store(IFormFileCollection posted) => posted.Select(f =>
    {
        using var stream = new MemoryStream();
        f.CopyTo(stream);
        var stored = new StoredFile("file$" + Interlocked.Increment(ref lastId), f.FileName, f.ContentType ?? "application/octet-stream", stream.ToArray());
        files[stored.Uuid] = stored;
        return stored;
    }).ToList();

    static Item Find(List<Item> items, string uuid) => items?.FirstOrDefault(i => i.Uuid == uuid);
    static object Short(Item i) => new { uuid = i.Uuid, title = i.Title };
    static object FileJson(StoredFile f) => new { uuid = f.Uuid, title = f.Title, mimeType = f.MimeType };
    static IResult NotFound(string uuid) => Results.Text($"Объект {uuid} не найден", statusCode: 404);
    static string StateTitle(string state) => state switch { "closed" => "Закрыт", "resumed" => "Возобновлен", _ => "Зарегистрирован" };
}
