using System.Globalization;

namespace Jalraro.Shared.Services;

/// <summary>
/// Maps the language names offered in the settings to the suffixes the models use (Category_zh,
/// Question_de, ...) and to the culture that is made current.
/// </summary>
public class CultureService
{
    public static readonly IReadOnlyDictionary<string, string> Languages = new Dictionary<string, string>
    {
        ["English"] = "en",
        ["中文"] = "zh",
        ["Español"] = "es",
        ["Türkçe"] = "tr",
        ["Deutsch"] = "de",
        ["Norsk"] = "no",
    };

    /// <summary>
    /// Unknown names give "en", which no model field carries, so the default text stays.
    /// </summary>
    public string GetCultureCode(string language) => Languages.GetValueOrDefault(language, "en");

    public void SetCulture(string language)
    {
        var culture = CultureInfo.GetCultureInfo(GetCultureCode(language));
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }
}
