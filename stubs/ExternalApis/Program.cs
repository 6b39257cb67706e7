// Stand-in for three outside services that cannot be reached from this machine: the WAQI feed,
// met.no locationforecast 2.0 (compact) and Geoapify reverse geocoding. It answers on their paths
// with only the fields the app reads, from places.json, choosing the place nearest to the asked
// position; forecast days and timeseries are dated from today.
using System.Globalization;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var places = JsonSerializer.Deserialize<List<Place>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

Place Nearest(double latitude, double longitude) => places.MinBy(p =>
    Math.Pow(p.Latitude - latitude, 2) + Math.Pow((p.Longitude - longitude) * Math.Cos(latitude * Math.PI / 180), 2))!;

static double Parse(string value) => double.Parse(value, CultureInfo.InvariantCulture);

// WAQI: feed/geo:{lat};{lon}/?token=...
app.MapGet("/feed/{geo}", (string geo) =>
{
    // The token query value is never read here, unlike WAQI, which answers status "error" for an
    // invalid token.
    var position = geo.StartsWith("geo:") ? geo[4..].Split(';') : [];
    if (position.Length != 2)
    {
        return Results.Json(new { status = "error", data = "Unknown station" });
    }
    var place = Nearest(Parse(position[0]), Parse(position[1]));
    var firstDay = DateTime.Today.AddDays(-1);
    object Days(int[] max) => max.Select((value, i) => new
    {
        day = firstDay.AddDays(i).ToString("yyyy-MM-dd"),
        avg = value * 3 / 4,
        min = value / 2,
        max = value
    });
    return Results.Json(new
    {
        status = "ok",
        data = new
        {
            aqi = place.Aqi,
            city = new { name = place.City, geo = new[] { place.Latitude, place.Longitude } },
            iaqi = place.Iaqi.ToDictionary(p => p.Key, p => new { v = p.Value }),
            forecast = new { daily = place.Forecast.ToDictionary(f => f.Key, f => Days(f.Value)) }
        }
    });
});

// met.no: weatherapi/locationforecast/2.0/compact?lat=..&lon=..
app.MapGet("/weatherapi/locationforecast/2.0/compact", (string lat, string lon) =>
{
    // No User-Agent is required here, unlike met.no, which refuses requests that lack an
    // identifying one.
    var weather = Nearest(Parse(lat), Parse(lon)).Weather;
    var now = DateTime.UtcNow;
    var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
    // Gives 20 entries six hours apart across five days. met.no's forecast steps hourly at first
    // and reaches further ahead.
    var timeseries = Enumerable.Range(0, 5 * 24 / 6)
        .Select(i => start.AddHours(6 * i))
        .Select(time =>
        {
            var day = Math.Min((time.Date - start.Date).Days, weather.Min.Length - 1);
            // Coldest in the early morning, warmest in the afternoon.
            var share = (1 - Math.Cos((time.Hour - 3) * Math.PI / 12)) / 2;
            return new
            {
                time,
                data = new
                {
                    instant = new
                    {
                        details = new
                        {
                            air_pressure_at_sea_level = weather.Pressure,
                            air_temperature = Math.Round(weather.Min[day] + share * (weather.Max[day] - weather.Min[day]), 1),
                            cloud_area_fraction = 50.0,
                            relative_humidity = weather.Humidity,
                            wind_from_direction = 200.0,
                            wind_speed = weather.Wind
                        }
                    },
                    next_12_hours = new
                    {
                        summary = new { symbol_code = weather.Symbols[day] },
                        details = new { precipitation_amount = weather.Symbols[day].Contains("rain") ? 2.5 : 0.0 }
                    }
                }
            };
        });
    return Results.Json(new
    {
        type = "Feature",
        properties = new
        {
            meta = new { updated_at = start, units = new { air_temperature = "celsius", wind_speed = "m/s", relative_humidity = "%", air_pressure_at_sea_level = "hPa" } },
            timeseries
        }
    });
});

// Geoapify: v1/geocode/reverse?lat=..&lon=..&apiKey=..
app.MapGet("/v1/geocode/reverse", (string lat, string lon) =>
{
    // The apiKey is ignored here, unlike Geoapify, which rejects requests without a valid key.
    var place = Nearest(Parse(lat), Parse(lon));
    return Results.Json(new
    {
        type = "FeatureCollection",
        features = new[]
        {
            new { type = "Feature", properties = new { city = place.City, country = place.Country, lat = place.Latitude, lon = place.Longitude } }
        }
    });
});

app.Run();

record Place(string City, string Country, double Latitude, double Longitude, int Aqi,
    Dictionary<string, double> Iaqi, Dictionary<string, int[]> Forecast, PlaceWeather Weather);

record PlaceWeather(double[] Min, double[] Max, string[] Symbols, double Wind, double Humidity, double Pressure);
