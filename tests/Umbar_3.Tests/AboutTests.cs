/*
 * Checks the weather and calendar clients against the stub servers: each test resets the settings,
 * reads the expected values, then points the link at an unreachable address and expects null.
 */
using Umbar_3.Classes;
using Xunit;

namespace Umbar_3.Tests;

[Collection("stubs")]
public class AboutTests(StubFixture stubs)
{
    [Fact]
    public async Task Weather_brings_the_citys_values_and_null_without_a_key_or_service()
    {
        stubs.Reset();
        var weather = await new Weather("YOUR_OPENWEATHERMAP_API_KEY", 473247, "ru").GetWeather();
        Assert.Equal((-4.5, 3.2, "RU", "пасмурно"), (weather.main.temp, weather.wind.speed, weather.sys.country, weather.weather[0].description));

        // An empty key and one missing from weather.json both get a 401 from the stub, which
        // GetWeather reports as null.
        Assert.Null(await new Weather("", 473247, "ru").GetWeather());
        Assert.Null(await new Weather("unknown-key", 473247, "ru").GetWeather());
        MySettings.Settings.LinkWeather = StubFixture.Dead + "/data/2.5/weather";
        Assert.Null(await new Weather("YOUR_OPENWEATHERMAP_API_KEY", 473247, "ru").GetWeather());
    }

    [Fact]
    public async Task Calendar_tells_working_days_weekends_holidays_and_shortened_days_apart()
    {
        stubs.Reset();
        // The start carries a time of day, yet the keys run from midnight of that day, one per day
        // for 10 days.
        var days = await new Calendar(10, new DateTime(2026, 11, 1, 15, 30, 0)).GetCalendar();

        Assert.Equal(Enumerable.Range(0, 10).Select(i => new DateTime(2026, 11, 1).AddDays(i)), days.Keys);
        Assert.Equal(new[] { "Выходной", "Рабочий", "Сокращённый", "Выходной", "Рабочий", "Рабочий", "Выходной", "Выходной", "Рабочий", "Рабочий" }, days.Values);

        MySettings.Settings.LinkCalendar = StubFixture.Dead + "/api/getdata";
        Assert.Null(await new Calendar(10, new DateTime(2026, 11, 1)).GetCalendar());
    }
}
