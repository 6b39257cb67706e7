// Stand-in for the Community.Blazor.MapLibre package (not served by NuGet here). It holds only the
// members the shared library calls. No map renderer is rebuilt: Map draws one dot per GeoJSON
// feature of each added layer, coloured from the layer's paint.
using System.Globalization;
using System.Text.Json;
using Community.Blazor.MapLibre.Models;
using Community.Blazor.MapLibre.Models.Source;
using MapStandIns;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Community.Blazor.MapLibre
{
    public class Map : ComponentBase
    {
        private readonly Dictionary<string, GeoJSONSource> _sources = new();
        private readonly List<Dot> _dots = new();
        private LngLat? _center;
        private double? _zoom;

        [Parameter] public EventCallback<EventArgs> OnLoad { get; set; }
        [Parameter] public MapOptions Options { get; set; } = new();
        [Parameter] public string Height { get; set; } = "400px";

        public Task SetCenter(LngLat center) => Change(() => _center = center);
        public Task SetZoom(double zoom) => Change(() => _zoom = zoom);
        public Task AddSource(string id, GeoJSONSource source) => Change(() => _sources[id] = source);
        /// <summary>
        /// The layer's dots are worked out once, from its source as it is now: a layer follows its
        /// source, as on a real map.
        /// </summary>
        public Task AddLayer(Layer layer) => Change(() => _dots.AddRange(LayerDots(layer)));

        private Task Change(Action change)
        {
            change();
            return InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var center = _center ?? Options.Center ?? new LngLat();
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Options.Container);
            Dots.Render(builder, "maplibre-stand-in", "100%", Height, center.Latitude, center.Longitude,
                _zoom ?? Options.Zoom, _dots);
            builder.CloseElement();
        }

        /// <summary>
        /// Like a real map, which raises load only after fetching its style, OnLoad comes a moment
        /// after the first render rather than within it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await Task.Delay(300);
                await OnLoad.InvokeAsync(EventArgs.Empty);
            }
        }

        private IEnumerable<Dot> LayerDots(Layer layer)
        {
            if (layer.Source == null || !_sources.TryGetValue(layer.Source, out var source) || source.Data == null)
            {
                yield break;
            }
            var data = JsonSerializer.SerializeToElement(source.Data);
            var paint = JsonSerializer.SerializeToElement(layer, layer.GetType()).TryGetProperty("paint", out var p) ? p : default;
            var radius = paint.ValueKind == JsonValueKind.Object && paint.TryGetProperty("circle-radius", out var r) ? r.GetDouble() : 5;
            if (!data.TryGetProperty("features", out var features))
            {
                yield break;
            }
            foreach (var feature in features.EnumerateArray())
            {
                var coordinates = feature.GetProperty("geometry").GetProperty("coordinates");
                feature.TryGetProperty("properties", out var properties);
                yield return new Dot(coordinates[1].GetDouble(), coordinates[0].GetDouble(),
                    ColorOf(paint, properties), radius, properties.ValueKind == JsonValueKind.Object ? properties.GetRawText() : "");
            }
        }

        /// <summary>
        /// A fixed colour string, or the stop whose value equals the feature's property.
        /// </summary>
        private static string ColorOf(JsonElement paint, JsonElement properties)
        {
            if (paint.ValueKind != JsonValueKind.Object || !paint.TryGetProperty("circle-color", out var color))
            {
                return "#3388ff";
            }
            if (color.ValueKind == JsonValueKind.String)
            {
                return color.GetString()!;
            }
            if (color.ValueKind == JsonValueKind.Object && properties.ValueKind == JsonValueKind.Object
                && properties.TryGetProperty(color.GetProperty("property").GetString()!, out var value))
            {
                foreach (var stop in color.GetProperty("stops").EnumerateArray())
                {
                    if (stop[0].GetRawText() == value.GetRawText())
                    {
                        return stop[1].GetString()!;
                    }
                }
            }
            return "#3388ff";
        }
    }
}

namespace Community.Blazor.MapLibre.Models
{
    public class LngLat
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    public class MapOptions
    {
        public string? Container { get; set; }
        public LngLat? Center { get; set; }
        public double Zoom { get; set; }
        public object? Style { get; set; }
    }

    public class Layer
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string? Id { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string? Type { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("source")]
        public string? Source { get; set; }
    }
}

namespace Community.Blazor.MapLibre.Models.Source
{
    public class GeoJSONSource
    {
        public object? Data { get; set; }
    }
}
