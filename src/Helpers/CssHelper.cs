/*
 * Maps an AQI value or a pollutant concentration to a label or CSS utility class names using six
 * bands. Each switch tests upper bounds in ascending order, so the first bound the value does not
 * exceed wins. Anything above the last bound falls to the discard arm. Zero and negative inputs
 * land in the first band. For the double mappers, NaN fails every relational test and also ends in
 * the last band.
 */
namespace Jalraro.Shared.Helpers
{
    public static class CssHelper
    {
        /// <summary>
        /// Bounds are inclusive: 50 is Good, 51 is Moderate, 101 is Unhealthy for Sensitive Groups,
        /// and 301 is Hazardous.
        /// </summary>
        public static string GetAqiDescription(int aqi) => aqi switch {
            <= 50 => "Good",
            <= 100 => "Moderate",
            <= 150 => "Unhealthy for Sensitive Groups",
            <= 200 => "Unhealthy",
            <= 300 => "Very Unhealthy",
            _ => "Hazardous"
        };

        /// <summary>
        /// The three AQI class mappers use the same bounds as GetAqiDescription, so a value's label
        /// and its colours always name the same band.
        /// </summary>
        public static string GetAqiColor(int aqi) => aqi switch
        {
            <= 50 => "text-green-500",
            <= 100 => "text-yellow-500",
            <= 150 => "text-orange-500",
            <= 200 => "text-red-500",
            <= 300 => "text-purple-500",
            _ => "text-maroon-500"
        };

        public static string GetAqiBackgroundColor(int aqi) => aqi switch
        {
            <= 50 => "bg-green-100",
            <= 100 => "bg-yellow-100",
            <= 150 => "bg-orange-100",
            <= 200 => "bg-red-100",
            <= 300 => "bg-purple-100",
            _ => "bg-maroon-100"
        };

        public static string GetAqiBackgroundColorDense(int aqi) => aqi switch
        {
            <= 50 => "bg-green-500",
            <= 100 => "bg-yellow-500",
            <= 150 => "bg-orange-500",
            <= 200 => "bg-red-500",
            <= 300 => "bg-purple-500",
            _ => "bg-maroon-500"
        };

        /// <summary>
        /// Bounds are fractional, so values between them matter: 12.05 is yellow, 35.4 is still
        /// yellow, and 35.41 is orange.
        /// </summary>
        public static string GetPm25BackgroundColor(double pm25) => pm25 switch
        {
            <= 12 => "bg-green-500",
            <= 35.4 => "bg-yellow-500",
            <= 55.4 => "bg-orange-500",
            <= 150.4 => "bg-red-500",
            <= 250.4 => "bg-purple-500",
            _ => "bg-maroon-500"
        };

        /// <summary>
        /// Only values up to 54 are green, so 54.5 already maps to yellow.
        /// </summary>
        public static string GetPm10BackgroundColor(double pm10) => pm10 switch
        {
            <= 54 => "bg-green-500",
            <= 154 => "bg-yellow-500",
            <= 254 => "bg-orange-500",
            <= 354 => "bg-red-500",
            <= 424 => "bg-purple-500",
            _ => "bg-maroon-500"
        };

        public static string GetNo2BackgroundColor(double no2) => no2 switch
        {
            <= 53 => "bg-green-500",
            <= 100 => "bg-yellow-500",
            <= 360 => "bg-orange-500",
            <= 649 => "bg-red-500",
            <= 1249 => "bg-purple-500",
            _ => "bg-maroon-500"
        };

        /// <summary>
        /// Here 4.4 stays green while 4.5 becomes yellow, and anything over 30.4 is maroon.
        /// </summary>
        public static string GetCoBackgroundColor(double co) => co switch
        {
            <= 4.4 => "bg-green-500",
            <= 9.4 => "bg-yellow-500",
            <= 12.4 => "bg-orange-500",
            <= 15.4 => "bg-red-500",
            <= 30.4 => "bg-purple-500",
            _ => "bg-maroon-500"
        };

        public static string GetSo2BackgroundColor(double so2) => so2 switch
        {
            <= 35 => "bg-green-500",
            <= 75 => "bg-yellow-500",
            <= 185 => "bg-orange-500",
            <= 304 => "bg-red-500",
            <= 604 => "bg-purple-500",
            _ => "bg-maroon-500"
        };
    }
}
