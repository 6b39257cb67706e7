/*
 * Shows a Leaflet map that, after its first render, centres on the user's location and plots each
 * air-quality perception fetched from the API as a styled point. BuildRenderTree hosts the
 * RealTimeMap component and captures a reference to it in realTimeMap. OnAfterRenderAsync then
 * runs the JS styling hook, GetLocation and GetPerceptions in sequence before replacing parameters
 * and re-rendering. GetLocation fills location from local storage first and overwrites it only
 * with a non-zero GPS fix. When location stays null, the centring step falls back to fixed
 * coordinates.
 */
using Jalraro.Shared.Api;
using Jalraro.Shared.Models;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalraro.Shared.Pages
{
    [Route("/mapleaflet")]
    public class MapLeaflet : ComponentBase
    {
        [Inject]
        private ApiService ApiService { get; set; } = null!;
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject]
        private ILocationService LocationService { get; set; } = null!;
        [Inject]
        private LocalStorageService LocalStorageService { get; set; } = null!;

        private bool _IsGps = false;
        /// <summary>
        /// Nullable tuple: null means neither local storage nor GPS supplied coordinates, and that
        /// triggers the fallback centre in OnAfterRenderAsync.
        /// </summary>
        private (double latitude, double longitude)? location;
        private string? errorMessage;
        /// <summary>
        /// Replaced by the reference capture in BuildRenderTree once the map component renders; the
        /// instance created here is what the field holds before that.
        /// </summary>
        private LeafletForBlazor.RealTimeMap realTimeMap = new LeafletForBlazor.RealTimeMap();
        /// <summary>
        /// Starting view passed to the map on the first render; OnAfterRenderAsync later swaps in a
        /// new object that also carries a centre.
        /// </summary>
        private LeafletForBlazor.RealTimeMap.LoadParameters parameters = new LeafletForBlazor.RealTimeMap.LoadParameters { zoomLevel = 11.0 };
        private LeafletForBlazor.RealTimeMap.MapOptions options = new LeafletForBlazor.RealTimeMap.MapOptions() {interactionOptions = new LeafletForBlazor.RealTimeMap.InteractionOptions { doubleClickZoom = true, shiftBoxZoom = false} }; 
        LeafletForBlazor.RealTimeMap.PointSymbol symbol1 = new LeafletForBlazor.RealTimeMap.PointSymbol { color = "green",
                                                                                                              fillColor = "darkgreen",
                                                                                                              radius = 10,
                                                                                                              weight = 3,
                                                                                                              opacity = 1,
                                                                                                              fillOpacity = 1 };

        protected override void BuildRenderTree( RenderTreeBuilder builder )
        {
            builder.OpenElement( 0, "div" );
            builder.AddAttribute( 1, "class" );
            builder.OpenComponent<LeafletForBlazor.RealTimeMap>( 2 );
            builder.AddComponentParameter( 3, "Parameters", parameters );
            builder.AddComponentParameter( 4, "Options", options );
            builder.AddComponentParameter( 5, "width", "100%" );
            // Reference captures are assigned during rendering, so realTimeMap points at the live
            // component by the time OnAfterRenderAsync calls into it.
            builder.AddComponentReferenceCapture( 6, value => realTimeMap = (LeafletForBlazor.RealTimeMap)value );
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync( bool firstRender )
        {
            // The DOM and the component reference exist only after the first render; later renders
            // skip the fetch and the recentring.
            if ( firstRender )
            {
                // Calls a global JS function by name; if the page does not define it, the call
                // throws and the steps below do not run.
                await JSRuntime.InvokeVoidAsync( "applyStylesToRealTimeMap" );

                // GetLocation has to finish before the parameters below read location.
                await GetLocation();
                await GetPerceptions();

                // A found location such as (59.9, 10.7) gives that centre at zoom 11, while a null
                // location gives the fixed fallback pair. The new object is what the map component
                // receives on the re-render.
                parameters = new() { location = new() { latitude = location?.latitude ?? 36.6512, longitude = location?.longitude ?? 117.1201 }, zoomLevel = 11 };

                StateHasChanged();
            }
        }

        /// <summary>
        /// Fetches every perception, turns each into a StreamPoint carrying the model as its value,
        /// uploads the points to the map's point layer, then styles them by their type string. A
        /// failed response or null data leaves the map without points and records no error.
        /// </summary>
        private async Task GetPerceptions()
        {
                var perceptions = await ApiService.GetAllAirQualityPerceptions(); 
                if ( perceptions.Success && perceptions.Data != null )
                {
                
                    IEnumerable<AirQualityPerceptionModel> items = perceptions.Data;
                    
                    var points = new List<LeafletForBlazor.RealTimeMap.StreamPoint>();
                    foreach (var item in items)
                    {
                        // The type is the perception's string form, which the Appearance filters
                        // below match. Each point gets a new guid.
                        points.Add(new LeafletForBlazor.RealTimeMap.StreamPoint
                        {
                            latitude = item.Location.Latitude,
                            longitude = item.Location.Longitude,
                            timestamp = item.InsertTime,
                            value = item,
                            type = item.Perception.ToString(),
                            guid = Guid.NewGuid()
                        });
                    }
                    await realTimeMap.Geometric.Points.upload(points, false);
                    // Points whose type string is "1" are drawn as radius-16 circles with a green
                    // fill; the next rule gives type "2" the same outline and opacity with a
                    // yellow fill.
                    realTimeMap.Geometric.Points.Appearance(item => item.type == "1", false).pattern = new LeafletForBlazor.RealTimeMap.PointSymbol { radius = 16,
                                                                                        color = "rgb(200,100,0)", 
                                                                                         opacity = 0.68,
                                                                                         fillColor = "green", 
                                                                                         weight = 4,
                                                                                         fillOpacity = 0.68 };
                    realTimeMap.Geometric.Points.Appearance(item => item.type == "2", false).pattern = new LeafletForBlazor.RealTimeMap.PointSymbol { radius = 16,
                                                                                        color = "rgb(200,100,0)", 
                                                                                         opacity = 0.68,
                                                                                         fillColor = "yellow", 
                                                                                         weight = 4,
                                                                                         fillOpacity = 0.68 };

                    // Force repaint of the map to reflect new locations
                    StateHasChanged();
                }
        }
        /// <summary>
        /// Sets location in two stages: first the value cached in local storage, then a fresh GPS
        /// reading if it is usable. Each StateHasChanged lets the page re-render with the stage
        /// just reached.
        /// </summary>
        private async Task GetLocation()
        {
            // Retrieve cached location
            location = await LocalStorageService.GetCoordinatesLocationAsync();
            StateHasChanged();

            try
            {
                var newLocation = await  LocationService.GetLocationAsync();
                // A reading of exactly (0, 0) counts as no fix, so location keeps the cached value
                // and _IsGps is false. One non-zero coordinate is enough, so (0, 5.2) is accepted.
                if ( newLocation.latitude != 0 || newLocation.longitude != 0 )  
                {
                    location = newLocation;
                    _IsGps = true;
                    StateHasChanged();
                }
                else
                {
                    _IsGps = false;
                }
                // Cleared after any lookup that did not throw, including a (0, 0) result.
                errorMessage = null;
            }
            catch (Exception ex)
            {
                // On failure location keeps whatever the cache returned, possibly null, and the
                // centre then falls back as in OnAfterRenderAsync.
                errorMessage = $"Error getting location: {ex.Message}";
                _IsGps = false;
            }
        }

        private async Task HandleMapLoad( EventArgs args )
        {

        }
        /// <summary>
        /// Writes a fixed message to the console; eventData is not read.
        /// </summary>
        public void OnClick( object eventData )
        {
            Console.WriteLine( "Layer has been clicked" );
        }

        public void onZoomLevel()
        {
            // Acts on the captured map component, so it reaches the rendered map only after the
            // reference capture has run.
            realTimeMap.View.setZoomLevel = 10;
        }
        public void onLocation()
        {

        }
        public void onBounds()
        {

        }
    }
}
