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
    /// Passes requests on to the stand-in, counting those for the WAQI feed.
    /// </summary>
    private class Counting() : DelegatingHandler(Hosts.StandIn.Server.CreateHandler())
    {
        public int AqiRequests;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri!.AbsolutePath.StartsWith("/feed/"))
            {
                Interlocked.Increment(ref AqiRequests);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

    private class AqiReply : HttpMessageHandler
    {
        public int Aqi;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("""{"status":"ok","data":{"aqi":""" + Aqi + ""","iaqi":{},"forecast":{"daily":{}}}}""", System.Text.Encoding.UTF8, "application/json")
            });
    }

    private readonly Counting _standIn = new();
    private readonly PageContext _context;

    public OutsideDataTests()
    {
        _context = new PageContext(_standIn);
        _context.KnownDevice();
    }

    public void Dispose() => _context.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd MMM");

    [Fact]
    public void The_aqi_panel_shows_the_nearest_place_with_pollutants_and_forecast_and_refreshes()
    {
        var panel = _context.Render<_Aqi>(p => p.Add(a => a.Location, (60.3, 5.4)).Add(a => a.CityName, "Bergen"));

        panel.WaitForAssertion(() => Assert.Contains("Air quality is satisfactory", panel.Markup));
        Assert.Contains(">17<", panel.Markup);
        Assert.Contains("Bergen", panel.Markup);
        Assert.Equal(["PM2.5", "PM10", "NO2"], panel.FindAll("p.text-left").Select(p => p.TextContent).Where(t => t.StartsWith("PM") || t == "NO2" || t == "CO"));
        Assert.Equal([$"{Day(1)}27 (O3)", $"{Day(2)}14 (PM2.5)", $"{Day(3)}31 (PM2.5)"],
            panel.FindAll("tbody tr").Select(r => string.Concat(r.QuerySelectorAll("p").Select(p => p.TextContent))));
        Assert.Equal(1, _standIn.AqiRequests);

        panel.FindComponent<MudIconButton>().Find("button").Click();
        panel.WaitForAssertion(() => Assert.Equal(2, _standIn.AqiRequests));
    }

    [Fact]
    public void The_weather_panel_shows_the_current_weather_and_the_next_three_days()
    {
        var panel = _context.Render<_Yr>(p => p.Add(y => y.Location, (60.3, 5.4)));

        panel.WaitForAssertion(() => Assert.Contains("7.4 m/s, 92 %, 998 hPa", panel.Markup));
        Assert.Contains("Current Weather", panel.Markup);
        var rows = panel.FindAll("div.grid-cols-3").Select(r => r.TextContent).ToList();
        Assert.Equal(3, rows.Count);
        Assert.StartsWith(DateTime.Today.AddDays(1).ToString("ddd dd MMM"), rows[0]);
        Assert.EndsWith("heavyrain", rows[0]);
        Assert.EndsWith("rain", rows[1]);
        Assert.EndsWith("cloudy", rows[2]);
    }

    [Fact]
    public void The_aqi_description_follows_the_bands()
    {
        var reply = new AqiReply();
        using var context = new PageContext(reply);
        context.KnownDevice();
        var bands = new[]
        {
            (-5, "satisfactory"), (50, "satisfactory"), (51, "acceptable"), (101, "sensitive groups"),
            (151, "increased for everyone"), (201, "emergency conditions"), (300, "emergency conditions"), (301, "more serious health effects")
        };
        foreach (var (aqi, text) in bands)
        {
            reply.Aqi = aqi;
            var panel = context.Render<_Aqi>(p => p.Add(a => a.Location, (59.9, 10.7)));
            panel.WaitForAssertion(() => Assert.Contains(text, panel.Markup));
        }
    }

    [Fact]
    public void The_aqi_is_fetched_again_only_past_500_metres_and_not_within_ten_seconds()
    {
        var panel = _context.Render<_Aqi>(p => p.Add(a => a.Location, (0.0, 0.0)));
        panel.WaitForAssertion(() => Assert.Equal(1, _standIn.AqiRequests));

        panel.Render(p => p.Add(a => a.Location, (59.9, 10.7)));
        panel.WaitForAssertion(() => Assert.Equal(2, _standIn.AqiRequests));

        panel.Render(p => p.Add(a => a.Location, (60.39, 5.32)));
        Thread.Sleep(TimeSpan.FromSeconds(10.5));
        panel.Render(p => p.Add(a => a.Location, (59.904, 10.7)));

        Thread.Sleep(500);
        Assert.Equal(2, _standIn.AqiRequests);
        Assert.Contains(">42<", panel.Markup);
    }
}
