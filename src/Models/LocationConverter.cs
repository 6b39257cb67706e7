using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalraro.Shared;

/// <summary>
/// Writes a (latitude, longitude) tuple as {"latitude":..,"longitude":..} and reads it back. The
/// tuple's fields are not properties, so System.Text.Json would otherwise write an empty object.
/// </summary>
public class LocationConverter : JsonConverter<(double Latitude, double Longitude)>
{
    public override (double Latitude, double Longitude) Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        double latitude = 0, longitude = 0;
        foreach (var property in document.RootElement.EnumerateObject())
        {
            if (property.Name.Equals("latitude", StringComparison.OrdinalIgnoreCase))
            {
                latitude = property.Value.GetDouble();
            }
            else if (property.Name.Equals("longitude", StringComparison.OrdinalIgnoreCase))
            {
                longitude = property.Value.GetDouble();
            }
        }
        return (latitude, longitude);
    }

    public override void Write(Utf8JsonWriter writer, (double Latitude, double Longitude) value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteNumber("latitude", value.Latitude);
        writer.WriteNumber("longitude", value.Longitude);
        writer.WriteEndObject();
    }
}
