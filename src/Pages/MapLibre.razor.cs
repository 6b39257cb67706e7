/*
 * Shows a localized notice above a MapLibre map, then centers the map on the user and plots air
 * quality perceptions. On first render the page reads saved coordinates from local storage, then
 * asks the location service for a GPS fix, which replaces the saved value when it is not (0, 0).
 * The map's OnLoad callback sets _isMapLoaded, centers on the known location, draws a grey circle
 * there, and fetches perceptions GeoJSON from the API as colour-coded points. After the map has
 * loaded, each later render re-centers on the current location, so a GPS result that arrives late
 * still moves the view.
 */
using Community.Blazor.MapLibre;
using Community.Blazor.MapLibre.Models;
using Community.Blazor.MapLibre.Models.Source;
using Jalraro.Shared.Api;
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Text.Json;

namespace Jalraro.Shared.Pages
{
    [Route("/map")]
    public class MapLibre : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Strings> Localizer { get; set; }

        [Inject]
        private ApiService ApiService { get; set; }

        [Inject]
        private ILocationService LocationService { get; set; }

        [Inject]
        private LocalStorageService LocalStorageService { get; set; }

        /// <summary>
        /// Holds a new Map until the reference capture in BuildRenderTree replaces it with the
        /// rendered component, which all SetCenter, SetZoom, AddSource and AddLayer calls target.
        /// </summary>
        private Map _map { get; set; } = new();

        /// <summary>
        /// Stays null until GetLocation assigns the stored coordinates, so the null checks below
        /// only skip work that runs before storage has answered.
        /// </summary>
        private (double Latitude, double Longitude)? location;

        /// <summary>
        /// The view before any location is applied: this center at zoom 3, later replaced by the
        /// location at zoom 11.
        /// </summary>
        private readonly MapOptions _mapOptions = new()
        {
            Container = "UniqueMapId",
            Center = new LngLat { Latitude = 36.6512, Longitude = 117.1201 },
            Zoom = 3,
            Style = "https://api.maptiler.com/maps/basic-v2/style.json?key=YOUR_MAPTILER_KEY"
        };

        private bool _IsGps;

        private string? errorMessage;
        private bool _isMapLoaded = false;

        /// <summary>
        /// The sequence numbers 0 to 14 are what Blazor's diff matches between renders, so each
        /// call must keep its own fixed number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "p-4 mb-2 bg-yellow-100 border border-yellow-300 text-yellow-800 rounded-md shadow-md flex items-center space-x-3");
            builder.AddMarkupContent(4, "<svg class=\"w-6 h-6 text-yellow-600 flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zm-.75-11a.75.75 0 011.5 0v4a.75.75 0 01-1.5 0V7zm.75 7a1 1 0 100-2 1 1 0 000 2z\" clip-rule=\"evenodd\"></path></svg>");

            builder.OpenElement(5, "div");
            builder.OpenElement(6, "strong");
            builder.AddContent(7, Localizer["MapTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "<br>");
            builder.AddContent(9, Localizer["MapText"].Value);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<Map>(10);
            // HandleMapLoad runs through this callback once the map reports it has loaded, so no
            // source or layer is added earlier.
            builder.AddComponentParameter(11, "OnLoad", EventCallback.Factory.Create<EventArgs>(this, HandleMapLoad));
            builder.AddComponentParameter(12, "Options", _mapOptions);
            builder.AddComponentParameter(13, "Height", "calc(100svh - 140px)");
            builder.AddComponentReferenceCapture(14, value => _map = (Map)value);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs after every render, including the ones that GetLocation's StateHasChanged calls
        /// cause.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await GetLocation();
            }

            // Both checks are needed: before load the map cannot be moved, and without a location
            // there is nothing to center on.
            if (_isMapLoaded && location != null)
            {
                await _map.SetCenter(new LngLat { Latitude = location.Value.Latitude, Longitude = location.Value.Longitude });
                await _map.SetZoom(11);
            }
        }

        private async Task GetLocation()
        {
            location = await LocalStorageService.GetCoordinatesLocationAsync();

            // Re-renders so the saved position can be applied before the GPS lookup finishes. With
            // nothing saved, storage gives (0, 0).
            StateHasChanged();

            try
            {
                var gpsCoordinates = await LocationService.GetLocationAsync();

                // A (0, 0) result counts as no fix, so the stored position is kept.
                if (gpsCoordinates.latitude != 0d || gpsCoordinates.longitude != 0d)
                {
                    location = gpsCoordinates;
                    _IsGps = true;
                    StateHasChanged();
                }
                else
                {
                    _IsGps = false;
                }

                this.errorMessage = null;
            }
            catch (Exception ex)
            {
                // The stored location stays in place when the GPS lookup throws.
                errorMessage = "Error getting location: " + ex.Message;
                _IsGps = false;
            }
        }

        /// <summary>
        /// Order matters: _isMapLoaded is set first so renders triggered from here on also
        /// re-center.
        /// </summary>
        private async Task HandleMapLoad(EventArgs args)
        {
            _isMapLoaded = true;

            if (location != null)
            {
                await _map.SetCenter(new LngLat { Latitude = location.Value.Latitude, Longitude = location.Value.Longitude });
                await _map.SetZoom(11);
            }

            if (location != null)
            {
                // Builds a one-point GeoJSON FeatureCollection. GeoJSON orders coordinates as
                // longitude then latitude, so the array below is reversed from the tuple.
                var userLocationData = new
                {
                    Type = "FeatureCollection",
                    Features = new[]
                    {
                        new
                        {
                            Type = "Feature",
                            Geometry = new
                            {
                                Type = "Point",
                                Coordinates = new double[] { location.Value.Longitude, location.Value.Latitude }
                            },
                            Properties = new
                            {
                                Description = "You are here"
                            }
                        }
                    }
                };

                // The camelCase policy turns Type, Features, Geometry and Coordinates into the
                // lower-case GeoJSON member names; the text is then read back into an object for
                // the source's Data.
                string userLocation = JsonSerializer.Serialize(userLocationData, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

                var locationObject = JsonSerializer.Deserialize<object>(userLocation, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
                await _map.AddSource("user-location", new GeoJSONSource { Data = locationObject });

                // Draws the user's point as one grey circle of radius 35 at half opacity, on the
                // "user-location" source added above.
                var circleLayer = new Jalraro.Shared.Models.MapLibre.SingleCircleLayerOptions
                {
                    Id = "userLocationLayer",
                    Type = "circle",
                    Source = "user-location",
                    Paint = new()
                    {
                        CircleColor = "#808080",
                        CircleRadius = 35,
                        CircleOpacity = 0.5
                    }
                };

                await _map.AddLayer(circleLayer);
            }

            // The perceptions are fetched on every load even without a location; when Success is
            // false no perceptions source or layer is added.
            var response = await this.ApiService.GetAllAirQualityPerceptionsGeoJson();

            if (response.Success)
            {
                var geoJsonData = JsonSerializer.Deserialize<object>(response.Data,
                    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

                await _map.AddSource("perceptions", new GeoJSONSource { Data = geoJsonData });

                // Colours come from each feature's "perception" property, the name the API's
                // GeoJSON writes, with stops for ratings 1 to 6.
                var circleLayer = new Jalraro.Shared.Models.MapLibre.CircleLayerOptions()
                {
                    Id = "perceptionsLayer",
                    Source = "perceptions",
                    Type = "circle",
                    Paint = new()
                    {
                        CircleColor = new()
                        {
                            Property = "perception",
                            Stops = [[1, "#00FF00"], [2, "#FFFF00"], [3, "#FFA500"], [4, "#FF0000"], [5, "#800080"], [6, "#800000"]]
                        },
                        CircleRadius = 10
                    }
                };

                // With these stops a feature whose "perception" is 3 gets the third colour,
                // "#FFA500"; the layer draws from the "perceptions" source added above.
                await _map.AddLayer(circleLayer);
            }
        }
    }
}
