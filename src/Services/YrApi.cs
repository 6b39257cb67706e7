/*
 * Fetches a compact weather forecast for a coordinate over HTTP and deserializes the JSON into the
 * classes below. WeatherService gets its HttpClient from IMainHttpClientService and adds a
 * User-Agent value to that client's default headers. It then requests a relative URL, so the host
 * comes from the client's base address. Several property names are snake_case, like
 * air_temperature and next_12_hours, so that they line up with the JSON keys. WeatherSummary is a
 * separate flattened shape that nothing in this file fills.
 */
using System.Globalization;
using System.Net.Http.Json;

namespace Jalraro.Shared.Services;
public class WeatherService
{
    private readonly HttpClient _httpClient;
    public WeatherService(IMainHttpClientService httpClientService)
    {
        _httpClient = httpClientService.GetYrApiClient();
        // ParseAdd appends to the client's default headers, so every request from this client
        // carries this User-Agent value.
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("jalraro/1.0 (contact@airquality.example)");
    }
    public async Task<WeatherResponse?> GetWeatherData(double latitude, double longitude)
    {
        // Invariant culture keeps the decimal point a dot, so 59.91 never becomes "59,91" under a
        // comma-decimal culture.
        var latStr = latitude.ToString(CultureInfo.InvariantCulture);
        var lonStr = longitude.ToString(CultureInfo.InvariantCulture);
        string url = $"compact?lat={latStr}&lon={lonStr}";
        // GetFromJsonAsync throws HttpRequestException on a non-success status, and it returns
        // null only when the body is JSON null.
        return await _httpClient.GetFromJsonAsync<WeatherResponse>(url);
    }
}

public class WeatherResponse
{
    public WeatherProperties? Properties { get; set; }
}

public class WeatherProperties
{
    public WeatherMeta? Meta { get; set; }
    public WeatherTimeseries[]? Timeseries { get; set; }
}

public class WeatherMeta
{
    public DateTime UpdatedAt { get; set; }
    public WeatherUnits? Units { get; set; }
}

public class WeatherUnits
{
    public string? air_pressure_at_sea_level { get; set; }
    public string? air_temperature { get; set; }
    public string? cloud_area_fraction { get; set; }
    public string? precipitation_amount { get; set; }
    public string? relative_humidity { get; set; }
    public string? wind_from_direction { get; set; }
    public string? wind_speed { get; set; }
}

public class WeatherTimeseries
{
    public DateTime Time { get; set; }
    public WeatherData? Data { get; set; }
}

public class WeatherData
{
    public WeatherInstant? Instant { get; set; }
    /// <summary>
    /// The member name is the JSON key next_12_hours itself.
    /// </summary>
    public Next12Hours? next_12_hours { get; set; }
}

public class WeatherInstant
{
    public WeatherDetails? Details { get; set; }
}

public class WeatherDetails
{
    public double air_pressure_at_sea_level { get; set; }
    public double air_temperature { get; set; }
    public double cloud_area_fraction { get; set; }
    public double relative_humidity { get; set; }
    public double wind_from_direction { get; set; }
    public double wind_speed { get; set; }
}

public class Next12Hours
{
    public Summary? Summary { get; set; }
    public Details? Details { get; set; }
}

public class Summary
{
    public string? symbol_code { get; set; }
}

public class Details
{
    /// <summary>
    /// Expected precipitation over the next twelve hours, in the unit given by
    /// WeatherUnits.precipitation_amount.
    /// </summary>
    public double precipitation_amount { get; set; }
}

public class WeatherSummary
{
    public double MinTemperature { get; set; }
    public double MaxTemperature { get; set; }
    public string? WeatherIcon { get; set; }
    public DateTime Date { get; set; }
}
