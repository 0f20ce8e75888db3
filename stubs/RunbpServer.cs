// Stand-in for the RUNBP registry site (the register of participants of the budget process):
// a search by organisation name answered with an HTML result page whose table "result" lists the
// matching registry entries (full name, INN, KPP, OGRN), built from stubs/data/runbp.json.
using System.Net;
using System.Text;

namespace Umbar.Stubs;

public class RunbpServer
{
    public class Entry
    {
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string Ogrn { get; set; }
    }

    readonly List<Entry> registry;

    public RunbpServer(string dataFolder) => registry = StubHost.Load<List<Entry>>(dataFolder, "runbp.json");

    public void Map(WebApplication app)
    {
        app.MapGet("/epbs/registry/ubpandnubp", (string search) =>
        {
            search = (search ?? "").Trim();
            var found = search.Length == 0 ? new List<Entry>() : registry.Where(e =>
                e.ShortName.Contains(search, StringComparison.OrdinalIgnoreCase) || e.FullName.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>РУНБП</title></head><body>");
            html.Append($"<h1>Результаты поиска: {WebUtility.HtmlEncode(search)}</h1><p>Найдено: {found.Count}</p>");
            html.Append("<table id=\"result\"><tr><th>Полное наименование</th><th>ИНН</th><th>КПП</th><th>ОГРН</th></tr>");
            foreach (var e in found)
                html.Append($"<tr><td>{WebUtility.HtmlEncode(e.FullName)}</td><td>{e.Inn}</td><td>{e.Kpp}</td><td>{e.Ogrn}</td></tr>");
            html.Append("</table></body></html>");
            return Results.Content(html.ToString(), "text/html; charset=utf-8");
        });
    }
}
