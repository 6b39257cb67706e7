/*
 * Checks ApiService, taken from the page context's services, against the test database, which is
 * reset before each test. The tests cover weekly answer counts and their change, the day's
 * questions and their follow-ups, and translation fallback. They also cover a perception that is
 * updated within the hour and added after it, community statistics, and AnswerRepository's reads
 * and writes. The "db" collection keeps these tests from running alongside the other classes in
 * that collection that share the database.
 */
using Dapper;
using Jalraro.Shared.Api;
using Jalraro.Shared.Models;
using Jalraro.Shared.Repository;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Jalraro.Tests;

/// <summary>
/// ApiService against the backend as the program wires it, on the test database.
/// </summary>
[Collection("db")]
public class BackendTests : IDisposable
{
    private readonly PageContext _context = new();
    private readonly ApiService _api;

    public BackendTests()
    {
        Hosts.ResetData();
        _api = _context.Services.GetRequiredService<ApiService>();
    }

    /// <summary>
    /// xUnit calls this synchronous Dispose, so it blocks until the context's async disposal has
    /// finished.
    /// </summary>
    public void Dispose() => _context.DisposeAsync().AsTask().GetAwaiter().GetResult();

    /// <summary>
    /// Dates the answer daysAgo days back and one minute earlier, so a daysAgo of 0 is just in the
    /// past.
    /// </summary>
    private Task Answer(string userId, int questionId, int optionId, int daysAgo = 0) =>
        _api.SaveAnswer(new AnswerModel { UserId = userId, QuestionId = questionId, OptionId = optionId, AnsweredAt = DateTime.Now.AddDays(-daysAgo).AddMinutes(-1) });

    [Fact]
    public async Task Saved_answers_give_the_personal_and_overall_numbers_back()
    {
        // Three answers fall in the last week (0, 1 and 2 days ago) and two in the week before (8
        // and 9 days ago). A second user answers once today.
        foreach (var daysAgo in new[] { 0, 1, 2, 8, 9 })
        {
            await Answer("alice", 1, 1, daysAgo);
        }
        await Answer("bob", 2, 3);

        Assert.Equal(3, (await _api.GetYourNumberOfAnswersLastWeek("alice")).Data);
        // The change is the rise over the week before, as a percentage: (3 − 2) / 2 gives 50. A
        // user with no answers the week before is expected to get 0.
        Assert.Equal(50, (await _api.GetYourNumberOfAnswersChange("alice")).Data);
        Assert.Equal(0, (await _api.GetYourNumberOfAnswersChange("bob")).Data);
        Assert.Equal(4, (await _api.GetNumberOfAnswersLastWeek()).Data);
        // Overall there are four answers this week against two before, and (4 − 2) / 2 gives 100.
        Assert.Equal(100, (await _api.GetNumberOfAnswersChange()).Data);
        Assert.Equal(1000, (await _api.YourContributionInPercentOfTotal("alice")).Data);
        Assert.Equal(100, (await _api.YourContributionInPercentOfTotal("bob")).Data);
        Assert.Equal(0, (await _api.YourContributionInPercentOfTotal("nobody")).Data);
    }

    [Fact]
    public async Task Todays_unanswered_questions_run_out_and_never_include_follow_ups()
    {
        var asked = new List<int>();
        // Loops until the day's question comes back null. Answering each one removes it from what
        // this user is offered.
        while ((await _api.GetUnansweredSurveyQuestionForToday("en", "carol")).Data is { } question)
        {
            Assert.NotEqual("Follow-Up", question.Category);
            Assert.NotEmpty(question.Options);
            asked.Add(question.Id);
            await Answer("carol", question.Id, question.Options[0].Id);
        }

        // Questions 1 to 6 were each offered once and the follow-up 7 never was. Running out still
        // gives a successful reply.
        Assert.Equal([1, 2, 3, 4, 5, 6], asked.Order());
        Assert.True((await _api.GetUnansweredSurveyQuestionForToday("en", "carol")).Success);
        var random = (await _api.GetRandomSurveyQuestion("no")).Data!;
        Assert.NotEqual("Follow-Up", random.Category);
        Assert.NotEmpty(random.Options);
        // Another user is still offered a question, so what is left is kept per user.
        Assert.NotNull((await _api.GetUnansweredSurveyQuestionForToday("en", "dave")).Data);
    }

    [Fact]
    public async Task A_question_by_id_comes_translated_with_its_options_and_follow_up()
    {
        var question = (await _api.GetQuestion(1, "no")).Data!;
        Assert.Equal("Har du hostet mer enn vanlig i dag?", question.Question);
        Assert.Equal(["Ja", "Nei"], question.Options.Select(o => o.Value));
        Assert.Equal(7, question.Options[0].FollowUpQuestionId);

        var followUp = (await _api.GetQuestion(7, "zh")).Data!;
        Assert.Equal("Follow-Up", followUp.Category);
        // The follow-up asked in Chinese comes back with English options, so a missing translation
        // falls back to English.
        Assert.Equal(["Yes", "No"], followUp.Options.Select(o => o.Value));

        var missing = await _api.GetQuestion(999, "en");
        Assert.False(missing.Success);
        Assert.NotEmpty(missing.Message);
    }

    [Fact]
    public async Task A_perception_is_added_then_updated_within_the_hour_and_read_back()
    {
        var perception = new AirQualityPerceptionModel { UserId = "erin", Perception = 2, Location = (59.91, 10.75) };
        // The second call for the same user within the hour changes the existing perception rather
        // than adding one. Only one row is read back, with the new value and place.
        Assert.True((await _api.AddOrUpdateAirQualityPerception(perception)).Data);
        perception.Perception = 5;
        perception.Location = (59.92, 10.76);
        Assert.True((await _api.AddOrUpdateAirQualityPerception(perception)).Data);

        // insert_time is the database's now(), which may be in another time zone than this process.
        void Recent(DateTime insertTime) => Assert.InRange(insertTime, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        var current = (await _api.GetCurrentAirQualityPerception("erin", 59.92, 10.76)).Data!;
        Assert.Equal(5, current.Perception);
        Assert.Equal((59.92, 10.76), current.Location);
        Recent(current.InsertTime);

        var all = (await _api.GetAllAirQualityPerceptions()).Data!;
        Assert.Equal((59.92, 10.76), Assert.Single(all).Location);
        Recent(all.Single().InsertTime);

        var geoJson = System.Text.Json.JsonDocument.Parse((await _api.GetAllAirQualityPerceptionsGeoJson()).Data!).RootElement;
        var feature = Assert.Single(geoJson.GetProperty("features").EnumerateArray());
        // GeoJSON puts longitude first, so index 0 is 10.76, while Location is (latitude,
        // longitude).
        Assert.Equal(10.76, feature.GetProperty("geometry").GetProperty("coordinates")[0].GetDouble());
        Assert.Equal(5, feature.GetProperty("properties").GetProperty("perception").GetInt32());
        Recent(feature.GetProperty("properties").GetProperty("insert_time").GetDateTime());

        Assert.Null((await _api.GetCurrentAirQualityPerception("frank", 59.92, 10.76)).Data);
    }

    [Fact]
    public async Task An_old_perception_is_not_updated_but_a_new_one_added()
    {
        var perception = new AirQualityPerceptionModel { UserId = "gina", Perception = 1, Location = (60.39, 5.32) };
        await _api.AddOrUpdateAirQualityPerception(perception);
        using (var connection = new NpgsqlConnection(Hosts.ConnectionString))
        {
            // Moving insert_time two hours back puts the perception outside the hour, so the next
            // call adds a second row.
            await connection.ExecuteAsync("UPDATE air_quality_perception SET insert_time = now() - interval '2 hours'");
        }

        await _api.AddOrUpdateAirQualityPerception(perception);

        Assert.Equal(2, (await _api.GetAllAirQualityPerceptions()).Data!.Count());
    }

    [Fact]
    public async Task Community_statistics_follow_the_culture_where_a_translation_exists()
    {
        await Answer("hal", 1, 1);
        await Answer("hal", 1, 1, 1);
        await Answer("hal", 4, 11);
        await Answer("ivy", 2, 3, 40);

        var days = (await _api.GetMostAnsweredDays()).Data!.ToList();
        // The test expects two day rows, with today first and its two answers.
        Assert.Equal(2, days.Count);
        Assert.Equal(DateTime.Today, days[0].ResponseDate);
        Assert.Equal(2, days[0].TotalResponses);
        Assert.Equal(3, (await _api.GetMostAnsweredMonth()).Data!.First().TotalResponses);

        var norwegian = (await _api.GetAnswerStatisticsByCategory("no")).Data!.ToList();
        // Three of the four answers fall in Symptoms: 3 × 100 / 4 gives 75, with the name in
        // Norwegian. The next category has no Norwegian name and keeps its English one.
        Assert.Equal(("Symptomer", 3, 75), (norwegian[0].Category, norwegian[0].TotalAnswers, norwegian[0].Percentage));
        Assert.Equal("Risk Factor Perception", norwegian[1].Category);
        Assert.Equal("Symptoms", (await _api.GetAnswerStatisticsByCategory("zh")).Data!.First().Category);

        var options = (await _api.GetMostChosenOptions("no")).Data!.ToList();
        // Question 1, option 1 was chosen twice. It reads "Ja" in Norwegian and "Yes" in Spanish.
        Assert.Equal(("Har du hostet mer enn vanlig i dag?", "Ja", 2), (options[0].Question, options[0].Value, options[0].SelectionCount));
        Assert.Equal("Yes", (await _api.GetMostChosenOptions("es")).Data!.First().Value);
    }

    [Fact]
    public async Task The_generic_repository_reads_and_writes_answers()
    {
        var answers = new AnswerRepository(Hosts.Configuration);
        Assert.True(await answers.Add(new AnswerModel { UserId = "jay", QuestionId = 1, OptionId = 1, FreeText = "first" }));

        var saved = Assert.Single(await answers.GetAll());
        Assert.True(saved.Id > 0);
        Assert.Equal("first", (await answers.GetById(saved.Id)).FreeText);

        saved.FreeText = "changed";
        Assert.True(await answers.Update(saved));
        Assert.Equal("changed", (await answers.GetById(saved.Id)).FreeText);

        // An upsert without an id adds a row. One with an existing id updates that row, which
        // leaves the count at two.
        Assert.True(await answers.Upsert(new AnswerModel { UserId = "jay", QuestionId = 2, OptionId = 3 }));
        Assert.Equal(2, (await answers.GetAll()).Count());
        saved.FreeText = "upserted";
        Assert.True(await answers.Upsert(saved));
        Assert.Equal("upserted", (await answers.GetById(saved.Id)).FreeText);
        Assert.Equal(2, (await answers.GetAll()).Count());

        Assert.True(await answers.Delete(saved));
        Assert.Null(await answers.GetById(saved.Id));
        // Deleting a row that is already gone returns false.
        Assert.False(await answers.Delete(saved));
    }
}
