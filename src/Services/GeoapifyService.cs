/*
 * Builds a Geoapify reverse-geocoding path relative to the client from GetGeoapifyClient and reads
 * the reply into GeoapifyResponse, where only Features, Properties and City are mapped.
 */
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;

namespace Jalraro.Shared.Services;

/// <summary>
/// Reverse geocoding of a position; the key comes from the setting Geoapify:ApiKey.
/// </summary>
public class GeoapifyService(IMainHttpClientService httpClientService, IConfiguration configuration)
{
    public async Task<GeoapifyResponse?> GetLocationCity(double latitude, double longitude)
    {
        // The invariant culture writes coordinates with a point, such as 59.91, under any current
        // culture. A missing key is sent as an empty apiKey.
        var url = string.Create(CultureInfo.InvariantCulture,
            $"reverse?lat={latitude}&lon={longitude}&apiKey={Uri.EscapeDataString(configuration["Geoapify:ApiKey"] ?? "")}");
        return await httpClientService.GetGeoapifyClient().GetFromJsonAsync<GeoapifyResponse>(url);
    }
}

public class GeoapifyResponse
{
    public List<GeoapifyFeature>? Features { get; set; }
}

public class GeoapifyFeature
{
    public GeoapifyProperties? Properties { get; set; }
}

public class GeoapifyProperties
{
    public string? City { get; set; }
}
