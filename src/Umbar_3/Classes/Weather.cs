/*
 * Fetches one city's current weather over HTTP and reads the JSON reply into the nested
 * WeatherClass objects. The key, city and language are fixed per instance, and the base address is
 * read from MySettings on each call. Any failure, including a non-success status, gives null
 * rather than an exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Umbar_3.Classes
{
    /// <summary>
    /// Current weather of a city from OpenWeatherMap; null on any failure.
    /// </summary>
    public class Weather
    {
        private readonly string apiKey;
        private readonly int cityId;
        private readonly string lang;

        public Weather(string apiKey, int cityId, string lang)
        {
            this.apiKey = apiKey;
            this.cityId = cityId;
            this.lang = lang;
        }

        public async Task<WeatherClass.Root> GetWeather()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // With units=metric the service gives temp in degrees Celsius and wind speed
                    // in metres per second; a null key is sent as an empty appid.
                    HttpResponseMessage response = await client.GetAsync($"{MySettings.Settings.LinkWeather}?id={cityId}&appid={Uri.EscapeDataString(apiKey ?? "")}&lang={lang}&units=metric");
                    if (!response.IsSuccessStatusCode)
                        return null;
                    // Json.NET reads only the fields declared in WeatherClass and skips the other
                    // keys of the reply.
                    return JsonConvert.DeserializeObject<WeatherClass.Root>(await response.Content.ReadAsStringAsync());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The lowercase property names match the reply's keys: main.temp, wind.speed, sys.country
        /// and the weather array's description.
        /// </summary>
        public class WeatherClass
        {
            public class Main
            {
                public double temp { get; set; }
            }

            public class Wind
            {
                public double speed { get; set; }
            }

            public class Sys
            {
                public string country { get; set; }
            }

            public class Condition
            {
                public string description { get; set; }
            }

            public class Root
            {
                public Main main { get; set; }
                public Wind wind { get; set; }
                public Sys sys { get; set; }
                public List<Condition> weather { get; set; }
            }
        }
    }
}
