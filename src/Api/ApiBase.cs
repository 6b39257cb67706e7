/*
 * Wraps an HttpClient to call JSON endpoints whose bodies are a ServiceResponse envelope, using
 * camel-case names and a LocationConverter for all serialization. The two Get overloads never
 * throw: null bodies and exceptions become a failed envelope with a message. PostToApi serializes
 * the payload and reports send failures and non-success status codes the same way. Once a
 * successful reply arrives, though, it throws when the decoded envelope is null, unsuccessful or
 * has no Data. So GET callers check Success, while POST callers must also catch exceptions.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Jalraro.Shared.Api;

public class ApiBase
{
    private readonly HttpClient _http;
    private readonly JsonSerializerOptions _jsonOptions;

    public ApiBase(HttpClient http)
    {
        _http = http;
        // Built once per instance and reused by every call, so request bodies and responses share
        // the same naming policy and converters.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,

            Converters = { new LocationConverter() },
        };
    }

    public async Task<ServiceResponse<T>> Get<T>(string url)
    {
        var response = new ServiceResponse<T>();

        try
        {
            var result = await _http.GetFromJsonAsync<ServiceResponse<T>>(url,_jsonOptions);

                    // A null result, such as a literal JSON null body, is not left as the fresh
                    // envelope, whose Success defaults to true.
                    if (result == null)
                    {
                        response.Success = false;
                        response.Message = "No response";
                        return response;
                    }

                    // The server's envelope is returned as-is, keeping its own Success, Message
                    // and Data.
                    response = result;
                    return response;
        }
        catch (HttpRequestException ex)
        {
            
            // GetFromJsonAsync throws this for non-success status codes as well as connection
            // failures.
            response.Success = false;
            response.Message = $"HTTP Request Error: {ex.Message}";
            return response;
        }
        catch (Exception ex)
        {
            // Anything else, such as a JsonException from a malformed body, is reported as a
            // general error rather than rethrown.
            response.Success = false;
            response.Message = $"General Error: {ex.Message}";  
            return response;
        }
    }
    /// <summary>
    /// A call with only a url binds the first overload, because C# prefers the candidate that needs
    /// no omitted optional arguments. Example: Get&lt;T&gt;("Items", 2, 20) requests
    /// "Items?pageNumber=2&amp;pageSize=20&amp;sortBy=Name&amp;sortOrder=asc&amp;search=".
    /// </summary>
    public async Task<ServiceResponse<T>> Get<T>(string url, int pageNumber = 1, int pageSize = 10, string sortBy = "Name", string sortOrder = "asc", string search = "" )
    {
        // Only search is escaped, and null counts as empty; for example "a&b" becomes "a%26b" so
        // it cannot split the query. sortBy and sortOrder are inserted as given.
        url += $"?pageNumber={pageNumber}&pageSize={pageSize}&sortBy={sortBy}&sortOrder={sortOrder}&search={Uri.EscapeDataString(search ?? string.Empty)}";

        var response = new ServiceResponse<T>();

        try
        {
            var result = await _http.GetFromJsonAsync<ServiceResponse<T>>(url, _jsonOptions);

            if (result == null)
            {
                response.Success = false;
                response.Message = "No response";
                return response;
            }

            response = result;
            return result;
        }
        catch (HttpRequestException ex)
        {

            response.Success = false;
            response.Message = $"HTTP Request Error: {ex.Message}";
            return response;
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.Message = $"General Error: {ex.Message}";
            return response;
        }
    }

    public async Task<ServiceResponse<T>> PostToApi<T>(string url, object data)
    {
        // Serialize the data to JSON
        var content = new StringContent(JsonSerializer.Serialize(data, _jsonOptions), Encoding.UTF8, "application/json");

        // Use HttpClient to send the POST request
        HttpResponseMessage httpResponse = new();
        // Only the send is guarded; exceptions while reading the body below propagate to the
        // caller.
        try
        {
            httpResponse = await _http.PostAsync(url, content);
        }
        catch (HttpRequestException ex)
        {
            return new ServiceResponse<T> { Success = false, Message = $"HTTP Request Error: {ex.Message}" };
        }
        catch (Exception ex)
        {
            return new ServiceResponse<T> { Success = false, Message = $"General Error: {ex.Message}" };
        }
        // Check if the response indicates success
        if (!httpResponse.IsSuccessStatusCode)
        {
            // The body is not read here; a 404 yields "Error: Not Found (Status Code: 404)".
            return new ServiceResponse<T> { Success = false, Message = $"Error: {httpResponse.ReasonPhrase} (Status Code: {(int)httpResponse.StatusCode})" };
        }
        // Deserialize the response content to ServiceResponse
        var response = await httpResponse.Content.ReadFromJsonAsync<ServiceResponse<T>>(_jsonOptions);

        // From here on, failures throw instead of returning an envelope, and a server Success of
        // false surfaces as an exception carrying the server's Message.
        if (response == null)
        {
            throw new Exception("No response");
        }

        if (!response.Success)
        {
            throw new Exception(response.Message);
        }

        // With an unconstrained T?, a value type such as bool keeps Data as plain bool, so this
        // check can only fire for reference types.
        if (response.Data == null)
        {
            throw new Exception("No data found");
        }

        return response;
    }
}
