/*
 * Relative route templates for the main API. Names in braces are placeholders that
 * UrlExtensions.Params fills from matching anonymous-object properties; templates without braces
 * are used unchanged.
 */
namespace Jalraro.Shared.Api
{
    public static class EndpointAddresses
    {
        public const string GetVersion = "Version";
        public const string GetPrivacyPolicy = "PrivacyPolicy";
        public const string DeleteMeMessage = "DeleteMeMessage";

        public const string GetRandomQuestion = "GetRandomQuestion/{cultureCode}";
        public const string SaveAnswer = "SaveAnswer";
        public const string GetQuestion = "GetQuestion/{id}/{cultureCode}";
        public const string GetNumberOfAnswersLastWeek = "GetNumberOfAnswersLastWeek";
        public const string GetNumberOfAnswersChange = "GetNumberOfAnswersChange";
        public const string GetYourNumberOfAnswersLastWeek = "GetYourNumberOfAnswersLastWeek/{userId}";
        public const string GetYourNumberOfAnswersChange = "GetYourNumberOfAnswersChange/{userId}";
        public const string GetMostAnsweredDays = "GetMostAnsweredDays";
        public const string GetMostAnsweredMonth = "GetMostAnsweredMonth";
        public const string GetAnswerStatisticsByCategory = "GetAnswerStatisticsByCategory/{cultureCode}";
        public const string YourContributionInPercentOfTotal = "YourContributionInPercentOfTotal/{userId}";

        /// <summary>
        /// Params fills the three placeholders in path order, and the latitude and longitude values
        /// must already be culture-independent strings.
        /// </summary>
        public const string GetCurrentAirQualityPerception = "GetCurrentAirQualityPerception/{userId}/{latitude}/{longitude}";
        public const string AddOrUpdateAirQualityPerception = "AddOrUpdateAirQualityPerception";
        public const string GetAllAirQualityPerceptions = "GetAllAirQualityPerceptions";
        public const string GetAllAirQualityPerceptionsGeoJson = "GetAllAirQualityPerceptionsGeoJson";

        public const string GetMostChosenOptions = "GetMostChosenOptions/{cultureCode}";

        /// <summary>
        /// The constant name differs from the route segment, which is
        /// GetUnansweredSurveyQuestionForToday; cultureCode comes before userId in the path.
        /// </summary>
        public const string GetUnansweredQuestionForToday = "GetUnansweredSurveyQuestionForToday/{cultureCode}/{userId}";

    }
}
