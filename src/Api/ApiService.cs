/*
 * Typed client for the main backend: each method fills a route template from EndpointAddresses
 * with Params and hands the result to ApiBase. Reads use the single-url Get, so failures come back
 * as unsuccessful ServiceResponse values. The two writes use PostToApi and can throw. The
 * HttpClient is taken once from IMainHttpClientService.GetMainApiClient at construction, and the
 * route strings are relative paths resolved by that client.
 */
using System.Globalization;
using Jalraro.Shared.Models;
using Jalraro.Shared.Services;

namespace Jalraro.Shared.Api;

public class ApiService : ApiBase
{
    public ApiService(IMainHttpClientService http) : base(http.GetMainApiClient())
    {

    }

    /// <summary>
    /// Anonymous-object property names must match the placeholder names exactly; here cultureCode
    /// fills {cultureCode}.
    /// </summary>
    public async Task<ServiceResponse<SurveyModel>> GetRandomSurveyQuestion(string cultureCode)
    {
        return await Get<SurveyModel>(EndpointAddresses.GetRandomQuestion.Params(new { cultureCode}));
    }

    public async Task<ServiceResponse<SurveyModel>> GetUnansweredSurveyQuestionForToday(string cultureCode, string userId)
    {
        // The template, not the property order, fixes the path order. cultureCode "en" with userId
        // "u1" gives "GetUnansweredSurveyQuestionForToday/en/u1".
        return await Get<SurveyModel>(EndpointAddresses.GetUnansweredQuestionForToday.Params(new { cultureCode, userId }));
    }

    public async Task<ServiceResponse<SurveyModel>> GetQuestion(int id, string cultureCode)
    {
        return await Get<SurveyModel>(EndpointAddresses.GetQuestion.Params(new { id, cultureCode }));
    }

    /// <summary>
    /// The route has no placeholders, so the constant is passed directly without Params.
    /// </summary>
    public async Task<ServiceResponse<int>> GetNumberOfAnswersLastWeek()
    {
        return await Get<int>(EndpointAddresses.GetNumberOfAnswersLastWeek);
    }

    public async Task<ServiceResponse<int>> GetYourNumberOfAnswersLastWeek(string userId)
    {
        return await Get<int>(EndpointAddresses.GetYourNumberOfAnswersLastWeek.Params(new { userId }));
    }

    public async Task<ServiceResponse<int>> GetNumberOfAnswersChange()
    {
        return await Get<int>(EndpointAddresses.GetNumberOfAnswersChange);
    }

    public async Task<ServiceResponse<int>> GetYourNumberOfAnswersChange(string userId)
    {
        return await Get<int>(EndpointAddresses.GetYourNumberOfAnswersChange.Params(new { userId }));
    }

    public async Task<ServiceResponse<int>> YourContributionInPercentOfTotal(string userId)
    {
        return await Get<int>(EndpointAddresses.YourContributionInPercentOfTotal.Params(new { userId }));
    }

    public async Task<ServiceResponse<IEnumerable<MostAnsweredDays>>> GetMostAnsweredDays()
    {
        return await Get<IEnumerable<MostAnsweredDays>>(EndpointAddresses.GetMostAnsweredDays);
    }

    public async Task<ServiceResponse<IEnumerable<MostAnsweredMonths>>> GetMostAnsweredMonth()
    {
        return await Get<IEnumerable<MostAnsweredMonths>>(EndpointAddresses.GetMostAnsweredMonth);
    }

    public async Task<ServiceResponse<IEnumerable<AnswerStatisticsByCategory>>> GetAnswerStatisticsByCategory(string cultureCode)
    {
        return await Get<IEnumerable<AnswerStatisticsByCategory>>(EndpointAddresses.GetAnswerStatisticsByCategory.Params(new { cultureCode }));
    }

    public async Task<ServiceResponse<IEnumerable<MostChosenOption>>> GetMostChosenOptions(string cultureCode)
    {
        return await Get<IEnumerable<MostChosenOption>>(EndpointAddresses.GetMostChosenOptions.Params(new { cultureCode }));
    }

    public async Task<ServiceResponse<AirQualityPerceptionModel>> GetCurrentAirQualityPerception(string userId, double latitude, double longitude)
    {
        // Formatting with "G" and the invariant culture always uses a dot. Without it, Params
        // would call ToString under the current culture and 59.91 could become "59,91". With
        // userId "u1", 59.91 and 10.75 the path is
        // "GetCurrentAirQualityPerception/u1/59.91/10.75".
        return await Get<AirQualityPerceptionModel>(EndpointAddresses.GetCurrentAirQualityPerception.Params(new { userId, latitude = latitude.ToString("G", CultureInfo.InvariantCulture), longitude = longitude.ToString("G", CultureInfo.InvariantCulture) }));
    }

    public async Task<ServiceResponse<IEnumerable<AirQualityPerceptionModel>>> GetAllAirQualityPerceptions()
    {
        return await Get<IEnumerable<AirQualityPerceptionModel>>(EndpointAddresses.GetAllAirQualityPerceptions);
    }

    public async Task<ServiceResponse<string>> GetAllAirQualityPerceptionsGeoJson()
    {
        // The GeoJSON arrives as a string inside Data and is not parsed here.
        return await Get<string>(EndpointAddresses.GetAllAirQualityPerceptionsGeoJson);
    }

    public async Task<ServiceResponse<bool>> SaveAnswer(AnswerModel answer)
    {
        // With T as bool, PostToApi's null-Data check never fires, but a server reply with Success
        // false still throws.
        return await PostToApi<bool>(EndpointAddresses.SaveAnswer, answer);
    }

    public async Task<ServiceResponse<bool>> AddOrUpdateAirQualityPerception(AirQualityPerceptionModel perception)
    {
        // Same contract as SaveAnswer: transport and status failures return a failed envelope,
        // while an unsuccessful server reply throws.
        return await PostToApi<bool>(EndpointAddresses.AddOrUpdateAirQualityPerception, perception);
    }
}
