/*
 * Lets shared code ask its host for the form factor and platform.
 */
namespace Jalraro.Shared.Services;

public interface IFormFactor
{
    string GetFormFactor();
    string GetPlatform();
}
