/*
 * Plain data classes for an air quality index reading. They hold an overall Aqi, current pollutant
 * readings under Iaqi, each carrying one value V, and daily forecast arrays for each pollutant.
 * Members that may be absent are nullable.
 */
namespace Jalraro.Shared.Services; 
public class AqiData
{
    public int Aqi { get; set; }
    public Iaqi? Iaqi { get; set; }
    public Forecast? Forecast { get; set; }
}

public class Iaqi
{
    public Pollutant? Pm25 { get; set; }
    public Pollutant? Pm10 { get; set; }
    public Pollutant? No2 { get; set; }
    public Pollutant? Co { get; set; }
    public Pollutant? So2 { get; set; }
}

public class Pollutant
{
    public double V { get; set; } // Value field
}

public class Forecast
{
    public DailyForecast? Daily { get; set; }
}

public class DailyForecast
{
    /// <summary>
    /// Each array holds one entry per forecast day, with the average, maximum and minimum for that
    /// day.
    /// </summary>
    public ForecastDetail[]? O3 { get; set; }
    public ForecastDetail[]? Pm10 { get; set; }
    public ForecastDetail[]? Pm25 { get; set; }
    public ForecastDetail[]? Uvi { get; set; }
}

public class ForecastDetail
{
    public int Avg { get; set; }
    public string? Day { get; set; }
    public int Max { get; set; }
    public int Min { get; set; }
}
