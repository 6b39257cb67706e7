/*
 * Hands out four separate HttpClient instances; ApiService is built on GetMainApiClient.
 */
namespace Jalraro.Shared.Services;

public interface IMainHttpClientService
{
    HttpClient GetMainApiClient();
    HttpClient GetWaqiApiClient();
    HttpClient GetYrApiClient();
    HttpClient GetGeoapifyClient();
}
