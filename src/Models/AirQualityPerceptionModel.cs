/*
 * Maps one row of the air_quality_perception table: a user's integer perception score at a
 * latitude and longitude pair, with its insert time; the tuple is converted to and from JSON by
 * LocationConverter.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalraro.Shared.Models;


[Table("air_quality_perception")]
public class AirQualityPerceptionModel
{
    [Column("id")]
    public int Id { get; set; }

    [Column("userid")]
    public string UserId { get; set; }

    [Column("perception")]
    public int Perception { get; set; }

    [Column("location")]
    [JsonConverter(typeof(LocationConverter))]
    public (double Latitude, double Longitude) Location { get; set; }

    [Column("insert_time")]
    public DateTime InsertTime { get; set; }
}
