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

    private (double latitude, double longitude)? _loadedLocation;
    private WeatherDetails? current;
    private string? currentSymbol;
    private List<WeatherSummary> nextDays = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "m-2 bg-gray-100 rounded-lg p-4 max-w-screen-sm");
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.subtitle2);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, Localizer["CurrentWeatherTitle"].Value)));
        builder.CloseComponent();
        if (current != null)
        {
            builder.OpenComponent<MudText>(6);
            builder.AddComponentParameter(7, "Typo", Typo.h6);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                text.AddContent(9, $"{current.air_temperature:0.#} °C {currentSymbol}")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(10);
            builder.AddComponentParameter(11, "Typo", Typo.body2);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
                text.AddContent(13, $"{current.wind_speed:0.#} m/s, {current.relative_humidity:0} %, {current.air_pressure_at_sea_level:0} hPa")));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(16, "Class", "mt-4");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(title => title.AddContent(18, Localizer["NextThreeDaysTitle"].Value)));
        builder.CloseComponent();
        foreach (var day in nextDays)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "grid grid-cols-3");
            builder.OpenComponent<MudText>(21);
            builder.AddComponentParameter(22, "Typo", Typo.body2);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, day.Date.ToString("ddd dd MMM", CultureInfo.CurrentCulture))));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(25);
            builder.AddComponentParameter(26, "Typo", Typo.body2);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, $"{day.MinTemperature:0.#} / {day.MaxTemperature:0.#} °C")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(29);
            builder.AddComponentParameter(30, "Typo", Typo.body2);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, day.WeatherIcon)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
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
        _loadedLocation = Location;
        try
        {
            var weather = await WeatherService.GetWeatherData(Location.Value.latitude, Location.Value.longitude);
            var timeseries = weather?.Properties?.Timeseries ?? [];
            var now = timeseries.FirstOrDefault()?.Data;
            current = now?.Instant?.Details;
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
