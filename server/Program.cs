/*
 * Builds the server's HTTP API: it reads the connection string, registers three repositories per
 * request scope and maps each shared endpoint address to one repository call. Every handler goes
 * through Reply, so a repository failure reaches the client as a ServiceResponse with Success =
 * false and the exception's message, not as an error status. Values such as cultureCode and userId
 * bind from the query string by parameter name. The two POST endpoints bind their body to
 * AnswerModel or AirQualityPerceptionModel.
 */
using System.Globalization;
using Jalraro.Shared.Api;
using Jalraro.Shared.Models;
using Jalraro.Shared.Repository;

var builder = WebApplication.CreateBuilder(args);

// A missing connection string throws here at startup, before any endpoint is mapped or served.
var configuration = new ConfigurationModel
{
    ConnectionString = builder.Configuration.GetConnectionString("Jalraro")
        ?? throw new InvalidOperationException("ConnectionStrings:Jalraro is not set")
};
// Each repository holds one connection, so every request gets its own repositories.
builder.Services.AddScoped(_ => new QuestionRepository(configuration));
builder.Services.AddScoped(_ => new AnswerRepository(configuration));
builder.Services.AddScoped(_ => new AirQualityPerceptionRepository(configuration));

var app = builder.Build();

app.MapGet(EndpointAddresses.GetRandomQuestion, (string cultureCode, QuestionRepository questions) =>
    Reply(() => questions.GetRandomSurveyQuestion(cultureCode)));
app.MapGet(EndpointAddresses.GetUnansweredQuestionForToday, (string cultureCode, string userId, QuestionRepository questions) =>
    Reply(() => questions.GetUnansweredSurveyQuestionForToday(cultureCode, userId)));
app.MapGet(EndpointAddresses.GetQuestion, (int id, string cultureCode, QuestionRepository questions) =>
    Reply(() => questions.GetQuestion(id, cultureCode)));

// Repository methods without arguments are passed as method groups, which match Func<Task<T>>
// directly; methods with arguments need a lambda.
app.MapGet(EndpointAddresses.GetNumberOfAnswersLastWeek, (AnswerRepository answers) =>
    Reply(answers.GetNumberOfAnswersLastWeek));
app.MapGet(EndpointAddresses.GetNumberOfAnswersChange, (AnswerRepository answers) =>
    Reply(answers.GetNumberOfAnswersChange));
app.MapGet(EndpointAddresses.GetYourNumberOfAnswersLastWeek, (string userId, AnswerRepository answers) =>
    Reply(() => answers.GetYourNumberOfAnswersLastWeek(userId)));
app.MapGet(EndpointAddresses.GetYourNumberOfAnswersChange, (string userId, AnswerRepository answers) =>
    Reply(() => answers.GetYourNumberOfAnswersChange(userId)));
app.MapGet(EndpointAddresses.YourContributionInPercentOfTotal, (string userId, AnswerRepository answers) =>
    Reply(() => answers.YourContributionInPercentOfTotal(userId)));
app.MapGet(EndpointAddresses.GetMostAnsweredDays, (AnswerRepository answers) =>
    Reply(answers.GetMostAnsweredDays));
app.MapGet(EndpointAddresses.GetMostAnsweredMonth, (AnswerRepository answers) =>
    Reply(answers.GetMostAnsweredMonth));
app.MapGet(EndpointAddresses.GetAnswerStatisticsByCategory, (string cultureCode, AnswerRepository answers) =>
    Reply(() => answers.GetAnswerStatisticsByCategory(cultureCode)));
app.MapGet(EndpointAddresses.GetMostChosenOptions, (string cultureCode, AnswerRepository answers) =>
    Reply(() => answers.GetMostChosenOptions(cultureCode)));
app.MapPost(EndpointAddresses.SaveAnswer, (AnswerModel answer, AnswerRepository answers) =>
    Reply(() => answers.Add(answer)));

// Both coordinates arrive as text and are parsed with the invariant culture inside the lambda, so
// a malformed value throws inside Reply and comes back as a failed envelope.
app.MapGet(EndpointAddresses.GetCurrentAirQualityPerception, (string userId, string latitude, string longitude, AirQualityPerceptionRepository perceptions) =>
    Reply(() => perceptions.GetCurrentAirQualityPerceptionAsync(userId,
        double.Parse(latitude, CultureInfo.InvariantCulture), double.Parse(longitude, CultureInfo.InvariantCulture))));
app.MapGet(EndpointAddresses.GetAllAirQualityPerceptions, (AirQualityPerceptionRepository perceptions) =>
    Reply(perceptions.GetAllAirQualityPerceptions));
app.MapGet(EndpointAddresses.GetAllAirQualityPerceptionsGeoJson, (AirQualityPerceptionRepository perceptions) =>
    Reply(perceptions.GetAllAirQualityPerceptionsGeoJson));
app.MapPost(EndpointAddresses.AddOrUpdateAirQualityPerception, (AirQualityPerceptionModel perception, AirQualityPerceptionRepository perceptions) =>
    Reply(() => perceptions.AddOrUpdateAirQualityPerception(perception)));

// Blocks here and serves requests until the host shuts down.
app.Run();

/// <summary>
/// Wraps a repository result in the ServiceResponse envelope that ApiBase reads; an exception
/// becomes Success = false with its message.
/// </summary>
static async Task<ServiceResponse<T>> Reply<T>(Func<Task<T>> call)
{
    try
    {
        // The await sits inside the try, so a task that faults later is caught as well as a call
        // that throws at once. Without it, an asynchronous failure would escape the envelope.
        return new ServiceResponse<T> { Data = await call() };
    }
    catch (Exception ex)
    {
        // Data is left at its default value when the call fails.
        return new ServiceResponse<T> { Success = false, Message = ex.Message };
    }
}

public partial class Program;
