using Jalraro.Shared.Services;

namespace Jalraro.Web.Services;

/// <summary>
/// Hands out a client per API from the named clients set up in AddJalraroServices. Each call gives
/// a new client, so headers one service adds do not pile up on another's.
/// </summary>
public class MainHttpClientService(IHttpClientFactory httpClientFactory) : IMainHttpClientService
{
    public static readonly string[] Apis = ["Main", "Waqi", "Yr", "Geoapify"];

    public HttpClient GetMainApiClient() => httpClientFactory.CreateClient("Main");
    public HttpClient GetWaqiApiClient() => httpClientFactory.CreateClient("Waqi");
    public HttpClient GetYrApiClient() => httpClientFactory.CreateClient("Yr");
    public HttpClient GetGeoapifyClient() => httpClientFactory.CreateClient("Geoapify");
}
