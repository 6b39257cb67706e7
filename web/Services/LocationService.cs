using Jalraro.Shared.Services;
using Microsoft.JSInterop;

namespace Jalraro.Web.Services;

/// <summary>
/// The browser's geolocation, through jalraro.getLocation in wwwroot/js/app.js. Each fix is also
/// cached, so the stored coordinates the pages read first are the last fix.
/// </summary>
public class LocationService(IJSRuntime jsRuntime, LocalStorageService localStorageService) : ILocationService
{
    public async Task<(double latitude, double longitude)> GetLocationAsync()
    {
        var position = await jsRuntime.InvokeAsync<Position>("jalraro.getLocation");
        await localStorageService.SetCoordinatesLocationAsync((position.Latitude, position.Longitude));
        return (position.Latitude, position.Longitude);
    }

    public record Position(double Latitude, double Longitude);
}
