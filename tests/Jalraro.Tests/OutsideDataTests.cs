using System.Net;
using Bunit;
using Jalraro.Shared.Components;
using MudBlazor;

namespace Jalraro.Tests;

/// <summary>
/// The AQI and weather panels with the web program's services, answered by the outside data
/// stand-in or by a handler that returns the same JSON shape.
/// </summary>
public class OutsideDataTests : IDisposable
{
    /// <summary>
    /// Answers with the JSON it is given, else passes the request on to the stand-in.
    /// </summary>
    private class Reply() : DelegatingHandler(Hosts.StandIn.Server.CreateHandler())
    {
        public string? Json;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Json == null
                ? base.SendAsync(request, cancellationToken)
                : Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Json, System.Text.Encoding.UTF8, "application/json") });
    }

    private readonly Reply _reply = new();
    private readonly PageContext _context;

    public OutsideDataTests()
    {
        _context = new PageContext(_reply);
        _context.KnownDevice();
    }

    public void Dispose() => _context.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd MMM");

    [Fact]
    public void The_aqi_panel_shows_the_nearest_place_with_pollutants_and_forecast()
    {
        var panel = _context.Render<_Aqi>(p => p.Add(a => a.Location, (60.3, 5.4)).Add(a => a.CityName, "Bergen"));

        panel.WaitForAssertion(() => Assert.Contains("Air quality is satisfactory", panel.Markup));
        Assert.Contains(">17<", panel.Markup);
        Assert.Contains("Bergen", panel.Markup);
        Assert.Equal(["PM2.5", "PM10", "NO2"], panel.FindAll("p.text-left").Select(p => p.TextContent).Where(t => t.StartsWith("PM") || t == "NO2" || t == "CO"));
        Assert.Equal([$"{Day(1)}27 (O3)", $"{Day(2)}14 (PM2.5)", $"{Day(3)}31 (PM2.5)"],
            panel.FindAll("tbody tr").Select(r => string.Concat(r.QuerySelectorAll("p").Select(p => p.TextContent))));
    }

    /// <summary>
    /// Rows are dated by local day and show the symbol nearest local noon, whatever the time zone.
    /// </summary>
    [Fact]
    public void The_weather_panel_shows_the_current_weather_and_the_next_three_days()
    {
        string[] symbols = ["rain", "heavyrain", "rain", "cloudy"];
        var timeseries = Enumerable.Range(0, 4).SelectMany(day => new[] { 6, 12, 18 }.Select(hour => new
        {
            time = DateTime.Today.AddDays(day).AddHours(hour).ToUniversalTime(),
            data = new
            {
                instant = new { details = new { air_temperature = day * 10 + hour / 6, wind_speed = 7.4, relative_humidity = 92, air_pressure_at_sea_level = 998 } },
                next_12_hours = new { summary = new { symbol_code = hour == 12 ? symbols[day] : "fog" } }
            }
        }));
        _reply.Json = System.Text.Json.JsonSerializer.Serialize(new { properties = new { timeseries } });

        var panel = _context.Render<_Yr>(p => p.Add(y => y.Location, (60.3, 5.4)));

        panel.WaitForAssertion(() => Assert.Contains("7.4 m/s, 92 %, 998 hPa", panel.Markup));
        Assert.Contains("Current Weather", panel.Markup);
        Assert.Contains("1 °C fog", panel.Markup);
        Assert.Equal(new[] { 1, 2, 3 }.Select(day => $"{DateTime.Today.AddDays(day):ddd dd MMM}{day * 10 + 1} / {day * 10 + 3} °C{symbols[day]}"),
            panel.FindAll("div.grid-cols-3").Select(r => r.TextContent));
    }

    /// <summary>
    /// The refresh button fetches again wherever the panel is, and each AQI gets its band's text;
    /// the hazardous one is coloured by a class.
    /// </summary>
    [Fact]
    public void The_refresh_button_fetches_again_and_the_description_follows_the_bands()
    {
        string Aqi(int aqi) => """{"status":"ok","data":{"aqi":""" + aqi + ""","iaqi":{},"forecast":{"daily":{}}}}""";
        _reply.Json = Aqi(-5);
        var panel = _context.Render<_Aqi>(p => p.Add(a => a.Location, (59.9, 10.7)));
        panel.WaitForAssertion(() => Assert.Contains(">-5<", panel.Markup));
        Assert.Contains("satisfactory", panel.Markup);

        var bands = new[]
        {
            (50, "satisfactory"), (51, "acceptable"), (101, "sensitive groups"), (151, "increased for everyone"),
            (201, "emergency conditions"), (300, "emergency conditions"), (301, "more serious health effects")
        };
        foreach (var (aqi, text) in bands)
        {
            _reply.Json = Aqi(aqi);
            panel.FindComponent<MudIconButton>().Find("button").Click();
            panel.WaitForAssertion(() => Assert.Contains($">{aqi}<", panel.Markup));
            Assert.Contains(text, panel.Markup);
        }
        Assert.Contains("text-maroon-500", panel.Find("h6").ClassList);
    }

    /// <summary>
    /// In the stand-in, Oslo (42) is nearest east of longitude 7.9835 at 60° north and Bergen (17)
    /// west of it. There 0.010° of longitude is about 556 m and 0.008° about 445 m.
    /// </summary>
    [Fact]
    public void The_aqi_is_fetched_again_only_past_500_metres_and_not_within_ten_seconds()
    {
        var moved = _context.Render<_Aqi>(p => p.Add(a => a.Location, (0.0, 0.0)));
        moved.WaitForAssertion(() => Assert.Contains(">17<", moved.Markup));
        // From (0, 0) the next place is fetched at once.
        moved.Render(p => p.Add(a => a.Location, (60.0, 7.987)));
        moved.WaitForAssertion(() => Assert.Contains(">42<", moved.Markup));
        var nudged = _context.Render<_Aqi>(p => p.Add(a => a.Location, (60.0, 7.987)));
        nudged.WaitForAssertion(() => Assert.Contains(">42<", nudged.Markup));

        // Within ten seconds no move is fetched, then or later.
        moved.Render(p => p.Add(a => a.Location, (60.39, 5.32)));
        Assert.Contains(">42<", moved.Markup);

        Thread.Sleep(TimeSpan.FromSeconds(10.5));
        Assert.Contains(">42<", moved.Markup);
        // Past them, 445 m across the border is not fetched and 556 m is.
        nudged.Render(p => p.Add(a => a.Location, (60.0, 7.979)));
        moved.Render(p => p.Add(a => a.Location, (60.0, 7.977)));

        moved.WaitForAssertion(() => Assert.Contains(">17<", moved.Markup));
        Assert.Contains(">42<", nudged.Markup);
    }
}
