// Stand-in for the LeafletForBlazor package (not served by NuGet here). It holds only the members
// the shared library calls. No map renderer is rebuilt: RealTimeMap draws one dot per uploaded
// point, coloured by the last Appearance pattern whose filter matches it.
using MapStandIns;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace LeafletForBlazor
{
    public class RealTimeMap : ComponentBase
    {
        public RealTimeMap()
        {
            Geometric = new GeometricLayers(this);
        }

        [Parameter] public LoadParameters Parameters { get; set; } = new();
        [Parameter] public MapOptions Options { get; set; } = new();
        [Parameter] public string width { get; set; } = "100%";
        [Parameter] public string height { get; set; } = "500px";

        public GeometricLayers Geometric { get; }
        public MapView View { get; } = new();

        internal void Refresh() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var center = Parameters.location ?? new Location();
            Dots.Render(builder, "realtime-map-stand-in", width, height, center.latitude, center.longitude,
                View.setZoomLevel ?? Parameters.zoomLevel,
                Geometric.Points.Items.Select(p =>
                {
                    var symbol = Geometric.Points.SymbolOf(p);
                    // Only the colour and radius reach the drawing; weight, opacity and
                    // fillOpacity are dropped, whereas Leaflet circle markers use them for stroke
                    // and fill.
                    return new Dot(p.latitude, p.longitude, symbol.fillColor ?? symbol.color ?? "#3388ff", symbol.radius, p.type ?? "");
                }));
        }

        public class LoadParameters
        {
            public Location? location { get; set; }
            public double zoomLevel { get; set; } = 10;
        }

        public class Location
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
        }

        public class MapOptions
        {
            /// <summary>
            /// interactionOptions is never read by this stub, so these settings change nothing,
            /// unlike Leaflet, where they turn those zoom gestures off.
            /// </summary>
            public InteractionOptions? interactionOptions { get; set; }
        }

        public class InteractionOptions
        {
            public bool doubleClickZoom { get; set; }
            public bool shiftBoxZoom { get; set; }
        }

        public class PointSymbol
        {
            public string? color { get; set; }
            public string? fillColor { get; set; }
            public double radius { get; set; } = 6;
            public double weight { get; set; }
            public double opacity { get; set; }
            public double fillOpacity { get; set; }
        }

        public class StreamPoint
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
            public DateTime timestamp { get; set; }
            public object? value { get; set; }
            public string? type { get; set; }
            public Guid guid { get; set; }
        }

        public class MapView
        {
            public double? setZoomLevel { get; set; }
        }

        public class GeometricLayers
        {
            internal GeometricLayers(RealTimeMap map)
            {
                Points = new PointsLayer(map);
            }

            public PointsLayer Points { get; }
        }

        public class PointsLayer
        {
            private readonly RealTimeMap _map;
            private readonly List<PointAppearance> _appearances = new();

            internal PointsLayer(RealTimeMap map)
            {
                _map = map;
            }

            internal List<StreamPoint> Items { get; } = new();

            /// <summary>
            /// Replaces the current points, or adds to them when append is true.
            /// </summary>
            public Task upload(List<StreamPoint> points, bool append)
            {
                if (!append)
                {
                    Items.Clear();
                }
                Items.AddRange(points);
                _map.Refresh();
                return Task.CompletedTask;
            }

            public PointAppearance Appearance(Func<StreamPoint, bool> filter, bool visible)
            {
                var appearance = new PointAppearance(filter, _map);
                _appearances.Add(appearance);
                return appearance;
            }

            internal PointSymbol SymbolOf(StreamPoint point) =>
                _appearances.LastOrDefault(a => a.pattern != null && a.Filter(point))?.pattern ?? new PointSymbol();
        }

        public class PointAppearance
        {
            private readonly RealTimeMap _map;
            private PointSymbol? _pattern;

            internal PointAppearance(Func<StreamPoint, bool> filter, RealTimeMap map)
            {
                Filter = filter;
                _map = map;
            }

            internal Func<StreamPoint, bool> Filter { get; }

            public PointSymbol? pattern
            {
                get => _pattern;
                set
                {
                    _pattern = value;
                    _map.Refresh();
                }
            }
        }
    }
}
