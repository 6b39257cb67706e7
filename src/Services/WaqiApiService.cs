using System.Globalization;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;

namespace Jalraro.Shared.Services;

/// <summary>
/// Reads the WAQI feed for a position; the token comes from the setting Waqi:Token.
/// </summary>
public class WaqiApiService(IMainHttpClientService httpClientService, IConfiguration configuration)
{
    public async Task<WaqiResponse> GetAqiData(double latitude, double longitude)
    {
        var url = string.Create(CultureInfo.InvariantCulture,
            $"feed/geo:{latitude};{longitude}/?token={Uri.EscapeDataString(configuration["Waqi:Token"] ?? "")}");
        return await httpClientService.GetWaqiApiClient().GetFromJsonAsync<WaqiResponse>(url) ?? new WaqiResponse();
    }
}

/// <summary>
/// Status is "ok" on success; otherwise Data is not filled.
/// </summary>
public class WaqiResponse
{
    public string? Status { get; set; }
    public AqiData? Data { get; set; }
}
