/*
 * Code-behind for the home page. On the first render it loads a location (stored coordinates, then
 * the device's position), looks up the city name, makes sure the device has a persisted id, then
 * loads this user's current air-quality perception for that location and their weekly answer
 * stats. The order matters: the city and perception lookups read `location`, and the perception
 * and stats requests send `_UserId`, so both must be set first. Each step writes fields that the
 * markup renders and reports failures through the snackbar or `errorMessage`.
 * `SaveAirQualityPerception` later sends the user's choice with the same id and location.
 */
using Jalraro.Shared.Api;
using Jalraro.Shared.Models;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Jalraro.Shared.Resources;
using Jalraro.Shared.Components;

namespace Jalraro.Shared.Pages;

[Route("/")]
public partial class Home : ComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IStringLocalizer<Strings> Localizer { get; set; } = default!;

    [Inject]
    private GeoapifyService GeoapifyService { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private ILocationService LocationService { get; set; } = default!;

    [Inject]
    private LocalStorageService LocalStorageService { get; set; } = default!;

    [Inject]
    private ApiService ApiService { get; set; } = default!;

    [Inject]
    private IFormFactor FormFactor { get; set; } = default!;

    /// <summary>
    /// Weekly stats filled by GetStats. Each value stays at its previous value (initially 0) when
    /// its own request fails, so one failed call does not blank the others.
    /// </summary>
    private int _AnswerCount = 0;
    private int _AnswerChange = 0;
    private int _YourContribution = 0;

    /// <summary>
    /// Selected perception id. 0 means nothing is selected, which GetColorPerception and GetSize
    /// treat specially.
    /// </summary>
    private int currentPerception = 0;

    private string svgColorClass = "500";

    private string _UserId = "";

    private AirQualityPerceptionModel? perceptionModel;

    private bool isFirstTimeSurvey = false;

    private bool _IsGps = false;

    protected override async Task OnInitializedAsync()
    {
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render, not only the first. The method keeps going after navigating, so
        // the survey flag and first-render loading still run.
        if (await LocalStorageService.IsFirstTimeOpenAsync())
        {
            Navigation.NavigateTo("/firstsettings", false, false);
        }

        // Re-read on each render so the markup reflects the current survey state.
        isFirstTimeSurvey = await LocalStorageService.IsFirstTimeSurveyAsync();

        if (firstRender)
        {
            // Location must come before the city lookup and the perception query, because both
            // read `location`.
            await GetLocation();
            await GetCityName();

            _UserId = await LocalStorageService.GetDeviceIdAsync();
            // On a device's first run, generate a GUID and persist it so later sessions reuse the
            // same id for perceptions and stats.
            if (string.IsNullOrEmpty(_UserId))
            {
                _UserId = Guid.NewGuid().ToString();
                await LocalStorageService.SetDeviceIdAsync(_UserId);
            }

            await GetCurrentAirQualityPerception();
            await GetStats();
        }
        
    }

    private async Task GetStats()
    {
        try
        {
            var numberOfAnswers = await ApiService.GetYourNumberOfAnswersLastWeek(_UserId);
            if (!numberOfAnswers.Success)
            {
                Snackbar.Add($"Error fetching stats: {numberOfAnswers.Message}", MudBlazor.Severity.Error);
            }
            if (numberOfAnswers.Success)
            {
                _AnswerCount = numberOfAnswers.Data;
            }

            var numberOfAnswersChange = await ApiService.GetYourNumberOfAnswersChange(_UserId);
            if (!numberOfAnswersChange.Success)
            {
                Snackbar.Add($"Error fetching stats: {numberOfAnswersChange.Message}", MudBlazor.Severity.Error);
            }
            if (numberOfAnswersChange.Success)
            {
                _AnswerChange = numberOfAnswersChange.Data;
            }

            var yourContribution = await ApiService.YourContributionInPercentOfTotal(_UserId);
            if (!yourContribution.Success)
            {
                Snackbar.Add($"Error fetching stats: {yourContribution.Message}", MudBlazor.Severity.Error);
            }
            if (yourContribution.Success)
            {
                _YourContribution = yourContribution.Data;
            }

            StateHasChanged();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error fetching stats: {ex.Message}", MudBlazor.Severity.Error);
        }
    }

    private (double Latitude, double Longitude)? location;
    private string? errorMessage;
    private string? cityName;
    private async Task GetLocation()
    {
        // Stored coordinates are shown first so the page has a location before the slower device
        // lookup finishes.
        location = await LocalStorageService.GetCoordinatesLocationAsync();
         
        StateHasChanged();
        

        try
        {
            var response = await LocationService.GetLocationAsync();

            // A (0, 0) reading is treated as no fix and the stored location is kept. Only one
            // coordinate has to be nonzero, so (59.9, 0) counts as a fix.
            if (response.latitude != 0 || response.longitude != 0)
            {
                location = response;
                _IsGps = true;
                StateHasChanged();
            }
            else
            {
                _IsGps = false;
            }   

            // Cleared only after a successful lookup, so the last error stays visible until then.
            errorMessage = null;
        }
        catch (Exception ex)
        {
            errorMessage = $"Error getting location: {ex.Message}";
            _IsGps = false;
            // Behold eksisterende lokasjon ved feil
        }  
    }

    private async Task GetCityName()
    {
        try
        {
            // Geocoding is skipped when the location equals (0, 0).
            if (location != (0, 0))
            {
                var result = await GeoapifyService.GetLocationCity(location!.Value.Latitude, location.Value.Longitude);
                if (result != null)
                {
                    // Takes the city of the first returned feature. This is null if any level of
                    // the response is missing.
                    cityName = result?.Features?.FirstOrDefault()?.Properties?.City;
                        
                }
            }
            
        }
        catch (Exception ex)
        {
            errorMessage = $"Error getting cityname: {ex.Message}";
            cityName = "";
        }  
    }

    private async Task GetCurrentAirQualityPerception()
    {
        try
        {
            // Relies on GetLocation and the device-id step having already set `location` and
            // `_UserId`.
            var response = await ApiService.GetCurrentAirQualityPerception(_UserId, location!.Value.Latitude, location!.Value.Longitude);
            if (!response.Success)
            {
                Snackbar.Add($"Error fetching perception: {response.Message}", MudBlazor.Severity.Error);
            }
            if (response.Success)
            {
                perceptionModel = response.Data;
            }
            // On a failed request the previous `perceptionModel` is kept, so `currentPerception`
            // shows the last known value, or 0 if there is none.
            currentPerception = perceptionModel?.Perception ?? 0;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error fetching perception: {ex.Message}", MudBlazor.Severity.Error);
        }
    }

    /// <summary>
    /// Returns a shade suffix for an icon: "500" for every icon when nothing is selected, "600" for
    /// the selected one and "300" for the rest. For example, with `currentPerception` 3, id 3 gives
    /// "600" and id 1 gives "300".
    /// </summary>
    private string GetColorPerception(int id)
    {
        if(currentPerception == 0)
        {
            return "500";
        }

        if(currentPerception == id)
        {
            return "600";
        }

        return "300";
    }

    /// <summary>
    /// The selected icon is drawn larger, at 40 instead of 36.
    /// </summary>
    private string GetSize(int id)
    {
        if(currentPerception == id)
        {
            return "40";
        }

        return "36";
    }
    private async Task SaveAirQualityPerception(int id)
    {
        // The selection is shown before the request finishes and is not reverted if saving fails.
        currentPerception = id;
        StateHasChanged();

        // The model is built from the current user id and location, so `location` must already be
        // set.
        perceptionModel = new AirQualityPerceptionModel
        {
            Perception = id,
            UserId = _UserId,
            Location = location!.Value
        };
        
        try
        {
            var response = await ApiService.AddOrUpdateAirQualityPerception(perceptionModel);
            if (!response.Success)
            {
                Snackbar.Add($"Error saving perception: {response.Message}", MudBlazor.Severity.Error);
            }
            if (response.Success)
            {
                Snackbar.Add("Perception saved", MudBlazor.Severity.Success);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error saving perception: {ex.Message}", MudBlazor.Severity.Error);
        }
    }

    private async Task HandleSurveyInfoClosed()
    {
        // Re-check survey status after info is closed
        isFirstTimeSurvey = await LocalStorageService.IsFirstTimeSurveyAsync();
        StateHasChanged(); // This triggers Blazor to re-render the component
    }
}
