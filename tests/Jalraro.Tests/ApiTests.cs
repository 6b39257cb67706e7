/*
 * Runs ApiService with no server, through an HttpMessageHandler that records each request and
 * answers with a fixed status and body. It also checks FluentValueValidator on single values. The
 * tests check the unwrapped data and the request path. They also check how a failing status,
 * unreadable JSON and a reply with success false come back.
 */
using System.Net;
using FluentValidation;
using Jalraro.Shared.Api;
using Jalraro.Shared.Services;

namespace Jalraro.Tests;

public class ApiTests
{
    [Fact]
    public void FluentValueValidator_gives_MudForm_the_messages_of_a_single_value()
    {
        // "abc" passes. The empty string fails only NotEmpty, so the list holds just "Required".
        // Four characters break MaximumLength(3) and give one message.
        var validator = new FluentValueValidator<string>(rule => rule.NotEmpty().WithMessage("Required").MaximumLength(3));

        Assert.Empty(validator.Validation("abc"));
        Assert.Equal(["Required"], validator.Validation(""));
        Assert.Single(validator.Validation("abcd"));
    }

    private class Reply(HttpStatusCode status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Holds every request sent through this handler, so a test can read the URI that
        /// ApiService built.
        /// </summary>
        public List<HttpRequestMessage> Requests { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") });
        }
    }

    private class Clients(HttpMessageHandler handler) : IMainHttpClientService
    {
        /// <summary>
        /// Each getter gets a new client on the one handler, so requests land in the same list
        /// whichever client ApiService uses.
        /// </summary>
        private HttpClient Client() => new(handler) { BaseAddress = new Uri("http://backend/") };
        public HttpClient GetMainApiClient() => Client();
        public HttpClient GetWaqiApiClient() => Client();
        public HttpClient GetYrApiClient() => Client();
        public HttpClient GetGeoapifyClient() => Client();
    }

    [Fact]
    public async Task ApiService_unwraps_a_successful_reply_and_fills_the_path()
    {
        var handler = new Reply(HttpStatusCode.OK, """{"data":{"id":7,"category":"Follow-Up","options":[{"id":1,"value":"Yes"}]},"success":true}""");

        var response = await new ApiService(new Clients(handler)).GetQuestion(7, "no");

        Assert.True(response.Success);
        Assert.Equal("Follow-Up", response.Data!.Category);
        Assert.Equal("Yes", response.Data.Options.Single().Value);
        // The path is built from the base address, GetQuestion, the id and the culture: 7 and "no"
        // give GetQuestion/7/no.
        Assert.Equal("http://backend/GetQuestion/7/no", handler.Requests.Single().RequestUri!.ToString());
    }

    [Fact]
    public async Task ApiService_turns_failed_replies_into_unsuccessful_responses()
    {
        var api = new ApiService(new Clients(new Reply(HttpStatusCode.InternalServerError, "")));
        var notFound = await api.GetNumberOfAnswersLastWeek();
        Assert.False(notFound.Success);
        Assert.StartsWith("HTTP Request Error", notFound.Message);

        var badJson = await new ApiService(new Clients(new Reply(HttpStatusCode.OK, "not json"))).GetMostAnsweredDays();
        Assert.False(badJson.Success);
        Assert.StartsWith("General Error", badJson.Message);

        // For this call a reply with success false does not come back as an unsuccessful response.
        // The task faults, and its inner exception carries the server's message.
        var refused = await new ApiService(new Clients(new Reply(HttpStatusCode.OK, """{"success":false,"message":"db down"}""")))
            .SaveAnswer(new() { UserId = "u" }).ContinueWith(t => t.Exception?.InnerException?.Message);
        Assert.Equal("db down", refused);

        var status = await api.AddOrUpdateAirQualityPerception(new() { UserId = "u" });
        Assert.False(status.Success);
        Assert.Contains("Status Code: 500", status.Message);
    }
}
