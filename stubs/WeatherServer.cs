// Stand-in for OpenWeatherMap's current-weather call (/data/2.5/weather?id=&appid=&units=&lang=).
// The cities and the API keys it accepts come from stubs/data/weather.json; temperatures are
// kept in °C and converted to the units asked for. A missing or unknown key gets 401 and an
// unknown city 404, with the service's {"cod","message"} body.
namespace Umbar.Stubs;

public class WeatherServer
{
    public class City
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public double TempCelsius { get; set; }
        public double WindSpeed { get; set; }
        public Dictionary<string, string> Description { get; set; }
    }

    class Data
    {
        public List<string> ApiKeys { get; set; }
        public List<City> Cities { get; set; }
    }

    readonly Data data;

    public WeatherServer(string dataFolder) => data = StubHost.Load<Data>(dataFolder, "weather.json");

    public void Map(WebApplication app)
    {
        app.MapGet("/data/2.5/weather", (int? id, string appid, string units, string lang) =>
        {
            if (string.IsNullOrEmpty(appid) || !data.ApiKeys.Contains(appid))
                return Results.Json(new { cod = 401, message = "Invalid API key. Please see https://openweathermap.org/faq#error401 for more info." }, statusCode: 401);
            var city = data.Cities.FirstOrDefault(c => c.Id == id);
            if (city == null)
                return Results.Json(new { cod = "404", message = "city not found" }, statusCode: 404);
            double temp = units switch
            {
                "metric" => city.TempCelsius,
                "imperial" => city.TempCelsius * 9 / 5 + 32,
                _ => city.TempCelsius + 273.15
            };
            double wind = units == "imperial" ? city.WindSpeed * 2.23694 : city.WindSpeed;
            string description = city.Description.TryGetValue(lang ?? "en", out var d) ? d : city.Description["en"];
            return Results.Json(new
            {
                id = city.Id, name = city.Name, cod = 200,
                main = new { temp = Math.Round(temp, 2) },
                wind = new { speed = Math.Round(wind, 2) },
                sys = new { country = city.Country },
                weather = new[] { new { description } }
            });
        });
    }
}
