// Stand-in for the public production-calendar service (/api/getdata?date1=YYYYMMDD&date2=YYYYMMDD):
// it answers one digit per day from date1 to date2, 0 working, 1 day off, 2 shortened, computed
// from the weekday and the holiday lists in stubs/data/calendar.json. A bad date or range gets
// 400 with the code 100.
using System.Globalization;

namespace Umbar.Stubs;

public class CalendarServer
{
    class Data
    {
        public List<DateTime> Holidays { get; set; }
        public List<DateTime> Shortened { get; set; }
        public List<DateTime> WorkingWeekends { get; set; }
    }

    readonly Data data;

    public CalendarServer(string dataFolder) => data = StubHost.Load<Data>(dataFolder, "calendar.json");

    public void Map(WebApplication app)
    {
        app.MapGet("/api/getdata", (string date1, string date2) =>
        {
            if (!DateTime.TryParseExact(date1, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                || !DateTime.TryParseExact(date2, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to)
                || to < from || (to - from).TotalDays > 366)
                return Results.Text("100", statusCode: 400);
            var days = new System.Text.StringBuilder();
            for (var day = from; day <= to; day = day.AddDays(1))
                days.Append(Kind(day));
            return Results.Text(days.ToString());
        });
    }

    char Kind(DateTime day)
    {
        if (data.Holidays.Contains(day)) return '1';
        if (data.WorkingWeekends.Contains(day)) return '0';
        if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) return '1';
        if (data.Shortened.Contains(day)) return '2';
        return '0';
    }
}
