// Stand-in helper shared by the map stand-ins: no map renderer is rebuilt here. Each map draws,
// inside its own element, one dot per point placed from its coordinates around the centre.
using System.Globalization;
using Microsoft.AspNetCore.Components.Rendering;

namespace MapStandIns;

internal record Dot(double Latitude, double Longitude, string Color, double Radius, string Label);

internal static class Dots
{
    /// <summary>
    /// Pixels per degree follow the web-map scale of 256 px per 360 degrees at zoom 0.
    /// </summary>
    public static void Render(RenderTreeBuilder builder, string cssClass, string width, string height,
        double centerLatitude, double centerLongitude, double zoom, IEnumerable<Dot> dots)
    {
        var scale = 256.0 / 360.0 * Math.Pow(2, zoom);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "style", $"position:relative;overflow:hidden;width:{width};height:{height};background:#eef3f7;border:1px solid #ccd");
        foreach (var dot in dots)
        {
            var x = (dot.Longitude - centerLongitude) * scale;
            var y = (centerLatitude - dot.Latitude) * scale;
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "map-dot");
            builder.AddAttribute(5, "title", dot.Label);
            builder.AddAttribute(6, "data-color", dot.Color);
            builder.AddAttribute(7, "style", string.Create(CultureInfo.InvariantCulture,
                $"position:absolute;left:calc(50% + {x:0.#}px - {dot.Radius}px);top:calc(50% + {y:0.#}px - {dot.Radius}px);width:{2 * dot.Radius}px;height:{2 * dot.Radius}px;border-radius:50%;background:{dot.Color};opacity:.8"));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
