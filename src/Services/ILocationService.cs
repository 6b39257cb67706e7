/*
 * Supplies a position as a latitude-longitude pair, asynchronously.
 */
namespace Jalraro.Shared.Services;

public interface ILocationService
{
    Task<(double latitude, double longitude)> GetLocationAsync();
}
