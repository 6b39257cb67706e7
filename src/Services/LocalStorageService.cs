using System.Globalization;
using Microsoft.JSInterop;

namespace Jalraro.Shared.Services;

/// <summary>
/// Keeps the device's settings in the browser's localStorage. Every value is stored as a string.
/// </summary>
public class LocalStorageService(IJSRuntime jsRuntime)
{
    private const string DeviceIdKey = "deviceId";
    private const string LanguageKey = "language";
    private const string TermsAcceptedKey = "termsAccepted";
    private const string SurveyInfoSeenKey = "surveyInfoSeen";
    private const string CoordinatesKey = "coordinatesLocation";
    private const string LastAqiApiCallKey = "lastAqiApiCall";

    private ValueTask<string?> GetItemAsync(string key) => jsRuntime.InvokeAsync<string?>("localStorage.getItem", key);

    private ValueTask SetItemAsync(string key, string value) => jsRuntime.InvokeVoidAsync("localStorage.setItem", key, value);

    public async Task<string> GetDeviceIdAsync() => await GetItemAsync(DeviceIdKey) ?? "";

    public async Task SetDeviceIdAsync(string deviceId) => await SetItemAsync(DeviceIdKey, deviceId);

    /// <summary>
    /// Null when no language has been chosen yet.
    /// </summary>
    public async Task<string?> GetLanguageAsync() => await GetItemAsync(LanguageKey);

    public async Task SetLanguageAsync(string language) => await SetItemAsync(LanguageKey, language);

    /// <summary>
    /// True until the terms have been accepted on this device.
    /// </summary>
    public async Task<bool> IsFirstTimeOpenAsync() => await GetItemAsync(TermsAcceptedKey) == null;

    public async Task SetTermsAcceptedAsync() => await SetItemAsync(TermsAcceptedKey, "true");

    /// <summary>
    /// True until the survey info has been seen on this device.
    /// </summary>
    public async Task<bool> IsFirstTimeSurveyAsync() => await GetItemAsync(SurveyInfoSeenKey) == null;

    public async Task SetSurveyInfoSeenAsync() => await SetItemAsync(SurveyInfoSeenKey, "true");

    /// <summary>
    /// The last cached position, or (0, 0), the pages' "no position", when none is cached.
    /// </summary>
    public async Task<(double Latitude, double Longitude)> GetCoordinatesLocationAsync()
    {
        var parts = (await GetItemAsync(CoordinatesKey))?.Split(',');
        if (parts?.Length == 2
            && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
        {
            return (latitude, longitude);
        }
        return (0, 0);
    }

    public async Task SetCoordinatesLocationAsync((double Latitude, double Longitude) location) =>
        await SetItemAsync(CoordinatesKey, string.Create(CultureInfo.InvariantCulture, $"{location.Latitude},{location.Longitude}"));

    public async Task<DateTime?> GetLastAqiApiCallTimestampAsync() =>
        DateTime.TryParse(await GetItemAsync(LastAqiApiCallKey), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var timestamp)
            ? timestamp
            : null;

    public async Task SetLastAqiApiCallTimestampAsync(DateTime timestamp) =>
        await SetItemAsync(LastAqiApiCallKey, timestamp.ToString("O", CultureInfo.InvariantCulture));
}
