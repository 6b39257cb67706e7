/*
 * Fills {Name} placeholders in a route template from the public properties of an object.
 */
namespace Jalraro.Shared.Api
{
    public static class UrlExtensions
    {
        public static string Params(this string urlTemplate, object parameters)
        {
            foreach (var prop in parameters.GetType().GetProperties())
            {
                var value = prop.GetValue(parameters);
                // A DateTime is formatted with a fixed pattern, other values use ToString(), and a
                // null value removes its placeholder. Example: "GetQuestion/{id}/{cultureCode}"
                // with id 3 and cultureCode "en" becomes "GetQuestion/3/en".
                if(value is DateTime dateTime)
                {
                    value = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); 
                }
                urlTemplate = urlTemplate.Replace("{" + prop.Name + "}", value?.ToString());
            }

            return urlTemplate;
        }
    }
}
