using Jalraro.Shared.Api;
using Jalraro.Shared.Services;
using Jalraro.Web.Services;
using MudBlazor.Services;

namespace Jalraro.Web;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The services the shared pages inject, with this host's implementations of its interfaces.
    /// Base addresses come from the settings Api:Main, Api:Waqi, Api:Yr and Api:Geoapify.
    /// </summary>
    public static IServiceCollection AddJalraroServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddMudServices();
        services.AddLocalization();
        foreach (var api in MainHttpClientService.Apis)
        {
            services.AddHttpClient(api, client => client.BaseAddress = new Uri(configuration[$"Api:{api}"]!));
        }
        services.AddScoped<IMainHttpClientService, MainHttpClientService>();
        services.AddScoped<ILocationService, LocationService>();
        services.AddSingleton<IFormFactor, FormFactor>();
        services.AddScoped<LocalStorageService>();
        services.AddSingleton<CultureService>();
        services.AddScoped<ApiService>();
        services.AddScoped<WaqiApiService>();
        services.AddScoped<GeoapifyService>();
        services.AddScoped<WeatherService>();
        return services;
    }
}
