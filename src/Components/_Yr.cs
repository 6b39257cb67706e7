/*
 * Renders a weather card for the Location parameter. When the position changes, it asks
 * WeatherService for a forecast, takes the first timeseries entry as the current weather, and
 * groups later entries by local date into at most three day summaries. BuildRenderTree only reads
 * current, currentSymbol and nextDays, which OnParametersSetAsync fills; until then, only the
 * titles show. A fetch that throws is shown in a snackbar and is not retried for the same
 * position.
 */
using System.Globalization;
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Components;

/// <summary>
/// Weather panel: the current weather at the position and a summary of each of the next three
/// days.
/// </summary>
public class _Yr : ComponentBase
{
    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = default!;
    [Inject] private WeatherService WeatherService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Parameter]
    public (double latitude, double longitude)? Location { get; set; }

    /// <summary>
    /// The last position a fetch was started for. Tuple equality compares by value, so re-rendering
    /// with the same coordinates does not fetch again.
    /// </summary>
    private (double latitude, double longitude)? _loadedLocation;
    private WeatherDetails? current;
    private string? currentSymbol;
    private List<WeatherSummary> nextDays = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "m-2 bg-gray-100 rounded-lg p-4 max-w-screen-sm");
        AddText(builder, 2, Typo.subtitle2, Localizer["CurrentWeatherTitle"].Value);
        if (current != null)
        {
            // "0.#" keeps at most one decimal, for example 7.0 gives "7" and 12.34 gives "12.3".
            // The symbol code is shown as raw text.
            AddText(builder, 3, Typo.h6, $"{current.air_temperature:0.#} °C {currentSymbol}");
            AddText(builder, 4, Typo.body2, $"{current.wind_speed:0.#} m/s, {current.relative_humidity:0} %, {current.air_pressure_at_sea_level:0} hPa");
        }
        AddText(builder, 5, Typo.subtitle2, Localizer["NextThreeDaysTitle"].Value, "mt-4");
        foreach (var day in nextDays)
        {
            // Sequences 6 to 10 repeat for each day, as a Razor loop would.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "grid grid-cols-3");
            // Day and month names follow CultureInfo.CurrentCulture, so they change with the
            // language chosen in the settings.
            AddText(builder, 8, Typo.body2, day.Date.ToString("ddd dd MMM", CultureInfo.CurrentCulture));
            AddText(builder, 9, Typo.body2, $"{day.MinTemperature:0.#} / {day.MaxTemperature:0.#} °C");
            AddText(builder, 10, Typo.body2, day.WeatherIcon);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The region scopes the text's numbers, so each call needs only its own sequence.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string? text, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        if (cssClass != null)
        {
            builder.AddComponentParameter(2, "Class", cssClass);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Fetches again only when the position has changed; (0, 0) is no position.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Location == null || Location == (0, 0) || Location == _loadedLocation)
        {
            return;
        }
        // Set before the call, so a failing position is not requested again until Location
        // changes.
        _loadedLocation = Location;
        try
        {
            var weather = await WeatherService.GetWeatherData(Location.Value.latitude, Location.Value.longitude);
            // A response without properties or timeseries gives an empty list, which leaves
            // current null and nextDays empty.
            var timeseries = weather?.Properties?.Timeseries ?? [];
            var now = timeseries.FirstOrDefault()?.Data;
            current = now?.Instant?.Details;
            // The current symbol comes from the first entry's twelve-hour summary, because an
            // instant carries no symbol.
            currentSymbol = now?.next_12_hours?.Summary?.symbol_code;
            nextDays = timeseries
                .Where(t => t.Time.ToLocalTime().Date > DateTime.Today && t.Data?.Instant?.Details != null)
                .GroupBy(t => t.Time.ToLocalTime().Date)
                .Take(3)
                .Select(day => new WeatherSummary
                {
                    Date = day.Key,
                    MinTemperature = day.Min(t => t.Data!.Instant!.Details!.air_temperature),
                    MaxTemperature = day.Max(t => t.Data!.Instant!.Details!.air_temperature),
                    WeatherIcon = day.OrderBy(t => Math.Abs(t.Time.ToLocalTime().Hour - 12))
                        .Select(t => t.Data!.next_12_hours?.Summary?.symbol_code)
                        .FirstOrDefault(symbol => symbol != null)
                })
                .ToList();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error fetching weather: " + ex.Message, Severity.Error);
        }
    }
}
