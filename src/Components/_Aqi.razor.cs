/*
 * Shows the air quality for a location: a headline index with a coloured badge and description,
 * readings for up to five pollutants, a table of upcoming daily forecast peaks, and a link to an
 * index calculator. The UI is built by hand in BuildRenderTree, which only reads the Current*
 * fields and ForecastData. FetchAqiData fills those fields from WaqiApiService.
 * OnParametersSetAsync decides whether a fetch is due, using a 10-second throttle, a one-hour
 * timestamp kept in LocalStorageService and the distance moved since the last successful fetch.
 * The refresh button calls FetchAqiData directly, skipping all of those checks.
 */
using Jalraro.Shared.Helpers;
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;
using System.Text.Json;

namespace Jalraro.Shared.Components;

public class _Aqi : ComponentBase
{
    /// <summary>
    /// SVG path markup handed to the refresh button's Icon parameter.
    /// </summary>
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    private const string CalculatorUrl = "https://aqicn.org/calculator/";

    /// <summary>
    /// Raw CSS emitted at the end of the render tree. The data-label-subtitle2 rule prints each
    /// cell's data-label attribute as generated content, and the Day column uses that class.
    /// component-small shrinks the pollutant name shown next to a forecast maximum.
    /// </summary>
    private const string ComponentStyles = "<style>\r\n    .component-small {\r\n        font-size: 0.5em;\r\n        opacity: 0.7;\r\n    }\r\n    .data-label-subtitle2::before {\r\n        content: attr(data-label);\r\n        font-family: 'Roboto', 'Helvetica', 'Arial', 'sans-serif';\r\n        font-size: 0.7rem;\r\n        font-weight: 800;\r\n        line-height: 1.57;\r\n        letter-spacing: 0.00714em;\r\n    }\r\n</style>";

    /// <summary>
    /// Starting at MinValue makes the first elapsed-time check come out huge, so the first
    /// parameter set is never throttled.
    /// </summary>
    private DateTime _lastParametersSetTimestamp = DateTime.MinValue;

    [Inject] private IStringLocalizer<Strings> Localizer { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private ILocationService LocationService { get; set; }
    [Inject] private LocalStorageService LocalStorageService { get; set; }
    [Inject] private WaqiApiService WaqiApiService { get; set; }

    /// <summary>
    /// When null, FetchAqiData uses its fallback coordinates, and no distance check can take place.
    /// </summary>
    [Parameter]
    public (double latitude, double longitude)? Location { get; set; }

    [Parameter]
    public string CityName { get; set; }

    /// <summary>
    /// Written only by FetchAqiData and read by BuildRenderTree. A pollutant left at 0 is not
    /// rendered.
    /// </summary>
    private int CurrentAqi;
    private string CurrentAqiDescription = "";
    private double CurrentPm25;
    private double CurrentPm10;
    private double CurrentNo2;
    private double CurrentCo;
    private double CurrentSo2;
    private DailyForecast ForecastData;

    /// <summary>
    /// Position used at the last successful fetch, or null if that fetch used the fallback
    /// coordinates. The next fetch is measured against it.
    /// </summary>
    private (double latitude, double longitude)? _previousLocation;

    /// <summary>
    /// Sequence numbers are fixed literals, so the diffing algorithm can match frames between
    /// renders. Numbers must not be reused or reordered when elements are added.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "m-2 grid grid-cols-2 pt-4 bg-gray-100 rounded-lg p-4 max-w-screen-sm");

        // Title
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "w-full content-center text-center col-span-2 mb-2");
        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Class", "text-left");
        builder.AddComponentParameter(6, "Typo", Typo.subtitle2);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, Localizer["AirQualityIndexTitle"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        // City
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "w-full content-center text-center col-span-2 mb-2");
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.subtitle1);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(city => city.AddContent(15, CityName)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        // Current values
        builder.OpenElement(17, "div");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "text-center");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "mr-4 rounded-lg " + CssHelper.GetAqiBackgroundColor(CurrentAqi));
        builder.OpenComponent<MudText>(22);
        builder.AddComponentParameter(23, "Typo", Typo.h6);
        builder.AddComponentParameter(24, "Class", CssHelper.GetAqiColor(CurrentAqi));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(aqi => aqi.AddContent(26, CurrentAqi)));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\r\n                ");
        builder.OpenComponent<MudText>(28);
        builder.AddComponentParameter(29, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(30, "Class", "mb-4");
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(description => description.AddContent(32, CurrentAqiDescription)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n            ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "m-2 grid grid-cols-3 max-w-screen-sm");
        // Missing readings are stored as 0 and hidden by these checks, so a genuine zero reading
        // is hidden too.
        if (CurrentPm25 > 0)
        {
            // Each pollutant opens its own region at 36, 50, 64, 78 or 92. Its inner sequence
            // numbers start from 0 again and cannot clash with the outer ones.
            RenderPollutant(builder, 36, "PM2.5", CurrentPm25, CssHelper.GetPm25BackgroundColor(CurrentPm25));
        }
        if (CurrentPm10 > 0)
        {
            RenderPollutant(builder, 50, "PM10", CurrentPm10, CssHelper.GetPm10BackgroundColor(CurrentPm10));
        }
        if (CurrentNo2 > 0)
        {
            RenderPollutant(builder, 64, "NO2", CurrentNo2, CssHelper.GetNo2BackgroundColor(CurrentNo2));
        }
        if (CurrentCo > 0)
        {
            RenderPollutant(builder, 78, "CO", CurrentCo, CssHelper.GetCoBackgroundColor(CurrentCo));
        }
        if (CurrentSo2 > 0)
        {
            RenderPollutant(builder, 92, "SO2", CurrentSo2, CssHelper.GetSo2BackgroundColor(CurrentSo2));
        }
        builder.CloseElement();
        builder.AddMarkupContent(106, "\r\n\r\n            ");

        builder.OpenComponent<MudIconButton>(107);
        builder.AddComponentParameter(108, "Icon", RefreshIcon);
        // Created with this as receiver, so the component re-renders after the fetch finishes. The
        // click ignores the throttle, the hourly check and the distance check.
        builder.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FetchAqiData));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(110, "\r\n    ");

        // Forecast
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "text-center");
        // ForecastData stays null until a successful fetch, so no table is shown before then.
        if (ForecastData != null)
        {
            // Each row has a Day cell and a Max cell. The Max cell shows the value, the pollutant
            // it came from, and a small square coloured by that value.
            RenderFragment<ForecastDetailViewModel> rowTemplate = context => row =>
            {
                row.OpenComponent<MudTd>(117);
                row.AddComponentParameter(118, "Class", "pt-0 pb-0 data-label-subtitle2");
                row.AddComponentParameter(119, "DataLabel", Localizer["DayLabel"].Value);
                row.AddAttribute(120, "ChildContent", (RenderFragment)(dayCell =>
                {
                    dayCell.OpenComponent<MudText>(121);
                    dayCell.AddComponentParameter(122, "Typo", Typo.subtitle2);
                    dayCell.AddAttribute(123, "ChildContent", (RenderFragment)(day => day.AddContent(124, FormatDate(context.Day))));
                    dayCell.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(125, "\r\n                    ");

                row.OpenComponent<MudTd>(126);
                row.AddComponentParameter(127, "Class", "pt-0 pb-0");
                row.AddComponentParameter(128, "DataLabel", Localizer["MaxLabel"].Value);
                row.AddAttribute(129, "ChildContent", (RenderFragment)(maxCell =>
                {
                    maxCell.OpenComponent<MudText>(130);
                    maxCell.AddComponentParameter(131, "Typo", Typo.subtitle2);
                    maxCell.AddAttribute(132, "ChildContent", (RenderFragment)(max =>
                    {
                        max.AddContent(133, context.Max);
                        max.AddContent(134, " ");
                        max.OpenElement(135, "span");
                        max.AddAttribute(136, "class", "component-small");
                        max.AddContent(137, "(");
                        max.AddContent(138, context.Component);
                        max.AddContent(139, ")");
                        max.CloseElement();
                    }));
                    maxCell.CloseComponent();
                    maxCell.AddContent(140, " ");
                    maxCell.OpenElement(141, "div");
                    // Uses the dense colour scale on the forecast maximum, unlike the headline
                    // badge, which uses GetAqiBackgroundColor.
                    maxCell.AddAttribute(142, "class", "w-4 h-4 rounded " + CssHelper.GetAqiBackgroundColorDense(context.Max));
                    maxCell.CloseElement();
                }));
                row.CloseComponent();
            };

            builder.OpenComponent<MudTable<ForecastDetailViewModel>>(113);
            builder.AddComponentParameter(114, "Dense", true);
            // Recomputed on every render from the current ForecastData.
            builder.AddComponentParameter(115, "Items", GetHighestForecasts());
            builder.AddAttribute(116, "RowTemplate", rowTemplate);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(143, "\r\n    ");

        // Link to the index description
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "w-full content-center text-center col-span-2 mb-2 mt-2");
        builder.OpenComponent<MudText>(146);
        builder.AddComponentParameter(147, "Class", "text-left");
        builder.AddComponentParameter(148, "Typo", Typo.subtitle2);
        builder.AddAttribute(149, "ChildContent", (RenderFragment)(link => link.AddContent(150, Localizer["IAQIDescriptionLink"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(151, "\r\n        ");
        builder.OpenComponent<MudLink>(152);
        builder.AddComponentParameter(153, "Href", CalculatorUrl);
        builder.AddComponentParameter(154, "Target", "_blank");
        builder.AddComponentParameter(155, "Color", Color.Primary);
        builder.AddComponentParameter(156, "Typo", Typo.subtitle2);
        builder.AddAttribute(157, "ChildContent", (RenderFragment)(url => url.AddContent(158, CalculatorUrl)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(159, "\r\n\r\n\r\n");
        builder.AddMarkupContent(160, ComponentStyles);
    }

    /// <summary>
    /// Writes three items per pollutant: name, colour square and value. Inside the three-column
    /// grid, each pollutant therefore fills exactly one row.
    /// </summary>
    private static void RenderPollutant(RenderTreeBuilder builder, int sequence, string label, double value, string colorClass)
    {
        builder.OpenRegion(sequence);

        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", "text-left");
        builder.AddComponentParameter(2, "Typo", Typo.subtitle2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(name => name.AddContent(4, label)));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n                    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "w-3 h-3 rounded " + colorClass);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n                    ");

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Class", "text-right pr-4");
        builder.AddComponentParameter(11, "Typo", Typo.subtitle2);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(amount => amount.AddContent(13, value)));
        builder.CloseComponent();

        builder.CloseRegion();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Example: a second call 3 seconds after the first returns here, unless the previous
        // location is exactly (0, 0). A null previous location does not equal (0, 0), so it still
        // throttles.
        if ((DateTime.UtcNow - _lastParametersSetTimestamp).TotalSeconds < 10 && _previousLocation != (0, 0))
        {
            return; // Prevent frequent navigations from multiple triggers from map
        }

        _lastParametersSetTimestamp = DateTime.UtcNow;

        // Read from LocalStorageService rather than a field, so the hourly rule does not depend on
        // this component instance.
        var lastApiCallTimestamp = await LocalStorageService.GetLastAqiApiCallTimestampAsync();

        var shouldFetchAqiData = false;

        // Checked in order. If there is no stamp, or it is more than an hour old, fetch even with
        // a null Location. Otherwise, with both points known, fetch only after moving more than
        // 500 m: 800 m fetches, 200 m does not. Otherwise fetch if Location exists but no previous
        // point does. A null Location with recent data never fetches.
        if (lastApiCallTimestamp == null || (DateTime.UtcNow - lastApiCallTimestamp.Value).TotalHours > 1)
        {
            shouldFetchAqiData = true;
        }
        else if (Location != null && _previousLocation != null)
        {
            var distance = CalculateDistance(Location.Value, _previousLocation.Value);
            if (distance > 500) // 500 meters
            {
                shouldFetchAqiData = true;
            }
        }
        else if (Location != null)
        {
            shouldFetchAqiData = true;
        }

        if (shouldFetchAqiData)
        {
            // FetchAqiData reports failures through the snackbar instead of throwing. The stored
            // timestamp changing is therefore the only sign of success here.
            await FetchAqiData();
            // Only updated after a successful fetch, which stamps a new timestamp, so distance is
            // measured from where data was last fetched and small moves add up until they pass 500
            // metres. Null when the fetch used the default coordinates.
            if (await LocalStorageService.GetLastAqiApiCallTimestampAsync() != lastApiCallTimestamp)
                _previousLocation = Location; // Update previous location
        }
    }

    /// <summary>
    /// Updates the fields only when the status is "ok" and Data is present. It writes the timestamp
    /// after all fields are set, so a failure part-way leaves the old stamp. Any exception becomes
    /// a snackbar message and is not rethrown.
    /// </summary>
    private async Task FetchAqiData()
    {
        try
        {
            var (latitude, longitude) = Location ?? (36.666668, 116.98333); // Default to some coordinates if Location is null
            var aqiResponse = await WaqiApiService.GetAqiData(latitude, longitude);

            if (aqiResponse.Status == "ok")
            {
                if (aqiResponse.Data == null)
                {
                    Snackbar.Add("Error fetching AQI data", Severity.Error);
                    return;
                }
                var aqiData = aqiResponse.Data;
                CurrentAqi = aqiData.Aqi;
                CurrentAqiDescription = GetAqiDescription(CurrentAqi);
                // An absent pollutant entry becomes 0, which BuildRenderTree treats as no reading.
                CurrentPm25 = aqiData.Iaqi.Pm25?.V ?? 0;
                CurrentPm10 = aqiData.Iaqi.Pm10?.V ?? 0;
                CurrentNo2 = aqiData.Iaqi.No2?.V ?? 0;
                CurrentCo = aqiData.Iaqi.Co?.V ?? 0;
                CurrentSo2 = aqiData.Iaqi.So2?.V ?? 0;
                // Replaces the whole forecast, and GetHighestForecasts derives the table rows from
                // it.
                ForecastData = aqiData.Forecast.Daily;

                await LocalStorageService.SetLastAqiApiCallTimestampAsync(DateTime.UtcNow);
            }
            else
            {
                Snackbar.Add("Error fetching AQI data", Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error fetching AQI data: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Each bound is inclusive: 50 gives Good, 101 gives the unhealthy-for-sensitive text, and
    /// anything above 300 gives Hazardous. Negative values fall into Good. The LocalizedString
    /// converts implicitly to its text.
    /// </summary>
    private string GetAqiDescription(int aqi)
    {
        return aqi switch
        {
            <= 50 => Localizer["AqiDescriptionGood"],
            <= 100 => Localizer["AqiDescriptionModerate"],
            <= 150 => Localizer["AqiDescriptionUnhealthyForSens"],
            <= 200 => Localizer["AqiDescriptionUnhealthy"],
            <= 300 => Localizer["AqiDescriptionVeryUnhealthy"],
            _ => Localizer["AqiDescriptionHazardous"],
        };
    }

    /// <summary>
    /// Haversine great-circle distance in metres between two degree-based points. Example: a pure
    /// latitude change of 0.005 degrees is 0.005 × π/180 ≈ 8.73e-5 radians, and multiplied by R
    /// gives about 556 m. That is enough to pass the 500 m trigger.
    /// </summary>
    private double CalculateDistance((double latitude, double longitude) point1, (double latitude, double longitude) point2)
    {
        var R = 6376500.0; // Radius of the Earth in meters
        var lat1 = point1.latitude * (Math.PI / 180);
        var lon1 = point1.longitude * (Math.PI / 180);
        var lat2 = point2.latitude * (Math.PI / 180);
        var lon2 = point2.longitude * (Math.PI / 180);

        var dLon = lon2 - lon1;

        // y is the haversine of the central angle, built from the latitude difference and the
        // longitude difference scaled by both cosines.
        var y = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);

        // Turns the haversine back into the central angle in radians. Atan2 stays well-behaved
        // when y is near 0 or 1.
        y = 2 * Math.Atan2(Math.Sqrt(y), Math.Sqrt(1 - y));
        var d = R * y;

        return d;
    }

    /// <summary>
    /// Uses a month-and-day pattern with Chinese characters when the UI language is Chinese, and
    /// otherwise a day number with abbreviated month. Strings that do not parse as dates are
    /// returned unchanged.
    /// </summary>
    private string FormatDate(string date)
    {
        if (DateTime.TryParse(date, out var parsedDate))
        {
            var culture = CultureInfo.CurrentUICulture;
            if (culture.TwoLetterISOLanguageName == "zh")
            {
                return parsedDate.ToString("M月d日", culture);
            }
            return parsedDate.ToString("dd MMM", culture);
        }
        return date;
    }

    /// <summary>
    /// Flattens the O3, PM10, PM2.5 and UVI series, skipping null ones. It keeps only days after
    /// today and returns one row per day with the largest Max among the components. Example: if one
    /// day has O3 at 40 and PM2.5 at 90, the row shows 90 (PM2.5). Days keep the order of their
    /// first appearance.
    /// </summary>
    private IEnumerable<ForecastDetailViewModel> GetHighestForecasts()
    {
        var highestForecasts = new List<ForecastDetailViewModel>();

        if (ForecastData != null)
        {
            var forecasts = new List<(string Component, ForecastDetail[] Details)>
            {
                ("O3", ForecastData.O3),
                ("PM10", ForecastData.Pm10),
                ("PM2.5", ForecastData.Pm25),
                ("UVI", ForecastData.Uvi)
            }.Where(f => f.Details != null);

            var groupedForecasts = forecasts
                .SelectMany(f => f.Details.Select(d => new { f.Component, Detail = d }))
                .Where(f => DateTime.TryParse(f.Detail.Day, out var day) && day > DateTime.Today)
                .GroupBy(f => f.Detail.Day);

            foreach (var group in groupedForecasts)
            {
                // OrderByDescending is stable, so on a tie the component listed first wins,
                // following the order O3, PM10, PM2.5, UVI.
                var maxForecast = group.OrderByDescending(f => f.Detail.Max).First();

                highestForecasts.Add(new ForecastDetailViewModel
                {
                    Day = maxForecast.Detail.Day,
                    Max = maxForecast.Detail.Max,
                    Component = maxForecast.Component
                });
            }
        }

        return highestForecasts;
    }

    /// <summary>
    /// One table row: the raw day string, formatted later by FormatDate, the highest maximum for
    /// that day, and the component it came from.
    /// </summary>
    private class ForecastDetailViewModel
    {
        public string Day { get; set; }
        public int Max { get; set; }
        public string Component { get; set; }
    }
}
