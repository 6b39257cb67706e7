/*
 * Circle layer definitions serialized to MapLibre style JSON: CircleLayerOptions colors circles
 * from a feature property through an Expression, while SingleCircleLayerOptions uses one fixed
 * color string plus an opacity. The JsonPropertyName attributes supply the MapLibre paint property
 * names.
 */
using Community.Blazor.MapLibre.Models;
using System.Text.Json.Serialization;

namespace Jalraro.Shared.Models.MapLibre;
public class CircleLayerOptions : Layer
{
    public CircleLayerOptions()
    {
        Type = "circle";
    }
    [JsonPropertyName("paint")]
    public CirclePaint Paint { get; set; } = new CirclePaint();
}

public class SingleCircleLayerOptions : Layer
{
    public SingleCircleLayerOptions()
    {
        Type = "circle"; // What kind of data to render
    }
    [JsonPropertyName("paint")]
    public SingleCirclePaint Paint { get; set; } = new SingleCirclePaint();
}
public class CirclePaint
{
    [JsonPropertyName("circle-radius")]
    public double CircleRadius { get; set; }

    [JsonPropertyName("circle-color")]
    public Expression? CircleColor { get; set; } = new Expression();
}
public class SingleCirclePaint
{
    [JsonPropertyName("circle-color")]
    public string? CircleColor { get; set; }
    
    
    [JsonPropertyName("circle-radius")]
    public double CircleRadius { get; set; }

    
    [JsonPropertyName("circle-opacity")]
    public double CircleOpacity { get; set; }
}
public class Expression
{
    // For feature.properties.X
    [JsonPropertyName("property")]
    public string? Property { get; set; }

    /// <summary>
    /// Each inner array is one stop, an input value followed by the output used at that value, for
    /// example [0, "#00ff00"].
    /// </summary>
    [JsonPropertyName("stops")]
    public object[][]? Stops { get; set; }
}
