/*
 * Reports the fixed form factor "Web" and the server process's operating system version, not the
 * browser's.
 */
using Jalraro.Shared.Services;

namespace Jalraro.Web.Services;

public class FormFactor : IFormFactor
{
    public string GetFormFactor() => "Web";

    public string GetPlatform() => Environment.OSVersion.ToString();
}
