/*
 * Renders the app's pages, layout and components with bUnit through PageContext, whose services
 * reach the test database. It then checks both what a user sees and what ends up stored.
 * PageContext helpers set up each test. KnownDevice returns the device id used as the user id,
 * GrantPosition sets the position, and Store and Read handle stored values. Every test starts from
 * reset data. Each test also gets back the culture that was current when its class was created.
 * Interactions retry through WaitForAssertion, because data arrives asynchronously after the first
 * render.
 */
using Bunit;
using Jalraro.Shared.Components;
using Jalraro.Shared.Models;
using Jalraro.Shared.Pages;
using Jalraro.Shared.Repository;
using Jalraro.Web.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace Jalraro.Tests;

/// <summary>
/// The pages with the services the web program registers, answered by the backend.
/// </summary>
[Collection("db")]
public class PageTests : IDisposable
{
    private readonly PageContext _context = new();
    private readonly AnswerRepository _answers = new(Hosts.Configuration);
    private readonly AirQualityPerceptionRepository _perceptions = new(Hosts.Configuration);

    public PageTests()
    {
        Hosts.ResetData();
    }

    /// <summary>
    /// This is captured when the test class is created, before a language pick can change the
    /// culture.
    /// </summary>
    private readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CurrentCulture;

    /// <summary>
    /// A language pick makes its culture current on this thread, so the next test gets the old one
    /// back.
    /// </summary>
    public void Dispose()
    {
        _context.DisposeAsync().AsTask().GetAwaiter().GetResult();
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = _culture;
    }

    private NavigationManager Navigation => _context.Services.GetRequiredService<NavigationManager>();

    [Fact]
    public void A_new_user_accepts_the_terms_and_lands_on_the_home_page()
    {
        _context.GrantPosition(59.91, 10.75);
        var home = _context.Render<Home>();
        // Without termsAccepted, the home page sends a new user to /firstsettings.
        home.WaitForAssertion(() => Assert.EndsWith("/firstsettings", Navigation.Uri));

        var welcome = _context.Render<Welcome>();
        Assert.Equal(5, welcome.FindAll("li, .mud-list-item").Count);
        welcome.Find("button").Click();

        welcome.WaitForAssertion(() => Assert.Equal("http://localhost/", Navigation.Uri));
        // Accepting stores termsAccepted as "true" and returns to the root.
        Assert.Equal("true", _context.Read("termsAccepted"));

        var again = _context.Render<Home>();
        again.WaitForAssertion(() => Assert.Contains("Oslo", again.Markup));
        // On the second visit the page stays at the root and shows Oslo, taken from the granted
        // position.
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    /// <summary>
    /// Answers whatever the survey shows, the way a person would for each input type, waiting for
    /// each answer to be saved before the next step.
    /// </summary>
    private static void AnswerShownQuestion(IRenderedComponent<_Survey> survey, Func<int> saved)
    {
        // Reads the saved count and retries the action until it stops throwing, since the control
        // may not be rendered yet. It then waits until exactly the expected number of further
        // answers is saved. Steps that only change input state expect 0.
        void Act(Func<Task> action, int answers = 0)
        {
            var before = saved();
            survey.WaitForAssertion(() => action());
            survey.WaitForAssertion(() => Assert.Equal(before + answers, saved()));
        }
        if (survey.FindAll("input[type=checkbox]").Count > 0)
        {
            // Ticking the first and third boxes saves nothing yet. The last button submits them,
            // saving one answer per ticked box, two in all.
            Act(() => survey.FindAll("input[type=checkbox]")[0].ChangeAsync(new() { Value = true }));
            Act(() => survey.FindAll("input[type=checkbox]")[2].ChangeAsync(new() { Value = true }));
            Act(() => survey.FindAll("button").Last().ClickAsync(new()), 2);
        }
        else if (survey.FindAll(".mud-rating-root").Count > 0)
        {
            // Each rating row is saved by its own click on the third input, which the daily survey
            // test reads back as a rating of 3.
            for (var row = survey.FindAll(".mud-rating-root").Count - 1; row >= 0; row--)
            {
                // Gives the lambda its own copy of the row instead of the shared loop variable.
                var index = row;
                Act(() => survey.FindAll(".mud-rating-root")[index].QuerySelectorAll("input")[2].ClickAsync(new()), 1);
            }
        }
        else if (survey.FindAll("input, textarea").Count > 0)
        {
            // Typing saves nothing, and the button then saves one answer with the text.
            Act(() => survey.Find("input, textarea").ChangeAsync(new() { Value = "Foggy and calm" }));
            Act(() => survey.Find("button").ClickAsync(new()), 1);
        }
        else
        {
            // Any other question is answered by clicking its first button, which saves one answer.
            Act(() => survey.Find("button").ClickAsync(new()), 1);
        }
    }

    [Fact]
    public void The_survey_info_shows_once_then_the_survey()
    {
        // The survey info has not been seen yet, so it shows before the survey.
        _context.KnownDevice(surveyInfoSeen: false);
        var home = _context.Render<Home>();
        home.WaitForAssertion(() => home.FindAll("button").Single(b => b.TextContent == "Start survey").Click());

        home.WaitForAssertion(() => Assert.Single(home.FindComponents<_Survey>()));
        Assert.Empty(home.FindComponents<_SurveyInfo>());
        // The stored flag is what keeps the info from showing again.
        Assert.Equal("true", _context.Read("surveyInfoSeen"));
    }

    [Fact]
    public async Task The_daily_survey_asks_every_input_type_saves_each_answer_and_says_thank_you()
    {
        var deviceId = _context.KnownDevice();
        var saved = 0;
        var survey = _context.Render<_Survey>(p => p.Add(s => s.OnAnswerSaved, () => saved++));

        var questions = new List<string>();
        // Twelve passes bound the loop in case the thank-you never appears. Each pass answers
        // whatever question is shown.
        for (var i = 0; i < 12 && !survey.Markup.Contains("Thank You!"); i++)
        {
            survey.WaitForAssertion(() => Assert.NotEmpty(survey.FindAll("button, input")));
            var question = survey.Find("p.mud-primary-text").TextContent;
            questions.Add(survey.Find("p").TextContent);
            AnswerShownQuestion(survey, () => saved);
            // Waits for the next question: its text must differ from the one just answered and
            // must not be empty.
            survey.WaitForAssertion(() => Assert.DoesNotContain(survey.Find("p.mud-primary-text").TextContent, new[] { question, "" }));
        }

        Assert.Contains("Thank You!", survey.Markup);
        Assert.Contains("Follow-Up", questions);
        var answered = (await _answers.GetAll()).Where(a => a.UserId == deviceId).ToList();
        // All seven questions have answers, so the follow-up 7 was reached through the first
        // option of a question that points to it.
        Assert.Equal([1, 2, 3, 4, 5, 6, 7], answered.Select(a => a.QuestionId).Distinct().Order());
        // The three rating rows of question 4 each give a row with rating 3. The two ticked boxes
        // of question 3 give two rows.
        Assert.Equal(3, answered.Count(a => a.QuestionId == 4 && a.Rating == 3));
        Assert.Equal(2, answered.Count(a => a.QuestionId == 3));
        Assert.Contains(answered, a => a.FreeText == "Foggy and calm");
        // The OnAnswerSaved callback ran once for each stored answer.
        Assert.Equal(answered.Count, saved);
    }

    /// <summary>
    /// Submitting with nothing ticked saves nothing, so the same question is the only one left.
    /// </summary>
    [Fact]
    public async Task The_last_question_left_is_shown_again_when_nothing_was_ticked()
    {
        var deviceId = _context.KnownDevice();
        // Answering questions 1, 2, 4, 5 and 6 leaves only question 3, the one with three
        // checkboxes.
        foreach (var questionId in new[] { 1, 2, 4, 5, 6 })
        {
            await _answers.Add(new AnswerModel { UserId = deviceId, QuestionId = questionId, OptionId = 1, AnsweredAt = DateTime.Now.AddMinutes(-1) });
        }
        var survey = _context.Render<_Survey>();
        survey.WaitForAssertion(() => Assert.Equal(3, survey.FindAll("input[type=checkbox]").Count));

        // Submits with no box ticked. The click is retried until the button is rendered.
        survey.WaitForAssertion(() => survey.FindAll("button").Last().Click());

        survey.WaitForAssertion(() => Assert.Equal(3, survey.FindAll("input[type=checkbox]").Count));
        Assert.Contains("What did you do today", survey.Markup);
    }

    [Fact]
    public void A_perception_is_saved_and_shown_as_chosen_on_the_next_visit()
    {
        _context.KnownDevice();
        var home = _context.Render<Home>();
        home.WaitForAssertion(() => Assert.Contains("Oslo", home.Markup));

        // Picks the fourth perception face.
        home.WaitForAssertion(() => home.FindAll("svg.cursor-pointer")[3].Click());
        home.WaitForAssertion(() => Assert.Contains("Perception saved", _context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message)));

        var nextVisit = _context.Render<Home>();
        // On the next visit the chosen face is drawn 40 wide and the others 36.
        nextVisit.WaitForAssertion(() => Assert.Equal("40", nextVisit.FindAll("svg.cursor-pointer")[3].GetAttribute("width")));
        Assert.Equal("36", nextVisit.FindAll("svg.cursor-pointer")[0].GetAttribute("width"));
    }

    [Fact]
    public async Task The_home_page_shows_the_answers_of_the_last_week_and_the_contribution()
    {
        var deviceId = _context.KnownDevice();
        // There are four answers in the last seven days (0 to 3 days ago) and three in the week
        // before (9 to 11). (4 − 3) / 3 gives 33 percent, shown as +33%.
        foreach (var daysAgo in new[] { 0, 1, 2, 3, 9, 10, 11 })
        {
            await _answers.Add(new AnswerModel { UserId = deviceId, QuestionId = 2, OptionId = 3, AnsweredAt = DateTime.Now.AddDays(-daysAgo).AddMinutes(-1) });
        }
        // Another user answers once, so this device leads.
        await _answers.Add(new AnswerModel { UserId = "someone else", QuestionId = 2, OptionId = 3 });

        var home = _context.Render<Home>();

        home.WaitForAssertion(() => Assert.Contains("the best contributor", home.Markup));
        Assert.Contains("Answers last 7 days", home.Markup);
        Assert.Contains(">4<", home.Markup);
        Assert.Contains("+33%", home.Markup);
    }

    [Fact]
    public async Task The_community_page_shows_days_months_options_and_categories()
    {
        _context.KnownDevice();
        _context.Store("language", "Norsk");
        await _answers.Add(new AnswerModel { UserId = "a", QuestionId = 1, OptionId = 1 });
        await _answers.Add(new AnswerModel { UserId = "b", QuestionId = 1, OptionId = 1 });
        await _answers.Add(new AnswerModel { UserId = "b", QuestionId = 5, OptionId = 16 });

        var page = _context.Render<SocialNetwork>();

        // Two of the three answers are to question 1. 2 × 100 / 3 shows as 66, so the fraction is
        // dropped rather than rounded. The answer to question 5 shows as Protective Behaviors
        // (33%), in English.
        page.WaitForAssertion(() => Assert.Contains("Symptomer (66%)", page.Markup));
        Assert.Contains($"{DateTime.Today:yyyy-MM-dd} - 3 Responses", page.Markup);
        Assert.Contains($"{DateTime.Today:yyyy-MM} - 3 Responses", page.Markup);
        Assert.Contains("Har du hostet mer enn vanlig i dag?", page.Markup);
        Assert.Contains("Protective Behaviors (33%)", page.Markup);
        // One chart series is expected for each of the two drawn charts.
        Assert.Equal(2, page.FindAll("path.mud-chart-serie").Count);
    }

    [Fact]
    public async Task The_map_shows_the_user_and_each_perception_coloured_by_its_value()
    {
        _context.KnownDevice(60.39, 5.32);
        _context.Store("coordinatesLocation", "60.39,5.32");
        await _perceptions.AddOrUpdateAirQualityPerception(new() { UserId = "a", Perception = 1, Location = (60.4, 5.3) });
        await _perceptions.AddOrUpdateAirQualityPerception(new() { UserId = "b", Perception = 6, Location = (60.3, 5.4) });

        var map = _context.Render<MapLibre>();

        // Three dots are expected: the two perceptions and one more. Colours are sorted ordinally
        // so the order of the layers doesn't matter.
        map.WaitForAssertion(() => Assert.Equal(["#00FF00", "#800000", "#808080"], map.FindAll(".map-dot").Select(d => d.GetAttribute("data-color")).Order(StringComparer.Ordinal)));
    }

    [Fact]
    public async Task The_leaflet_map_shows_every_perception_as_a_point()
    {
        _context.KnownDevice();
        await _perceptions.AddOrUpdateAirQualityPerception(new() { UserId = "a", Perception = 1, Location = (59.9, 10.7) });
        await _perceptions.AddOrUpdateAirQualityPerception(new() { UserId = "b", Perception = 2, Location = (59.8, 10.8) });
        await _perceptions.AddOrUpdateAirQualityPerception(new() { UserId = "c", Perception = 5, Location = (59.7, 10.9) });

        var map = _context.Render<MapLeaflet>();

        // Three perceptions give three colours. Ordinal sorting puts "#3388ff" before the named
        // colours.
        map.WaitForAssertion(() => Assert.Equal(["#3388ff", "green", "yellow"], map.FindAll(".map-dot").Select(d => d.GetAttribute("data-color")).Order(StringComparer.Ordinal)));
        _context.JSInterop.VerifyInvoke("applyStylesToRealTimeMap");
    }

    [Fact]
    public async Task The_settings_page_stores_the_language_and_the_texts_follow_it()
    {
        var deviceId = _context.KnownDevice();
        // MudSelect draws its options in a popover, which needs a popover provider rendered in the
        // same context.
        _context.Render<MudPopoverProvider>();
        var settings = _context.Render<Settings>();
        settings.WaitForAssertion(() => Assert.Contains("GUID: " + deviceId, settings.Markup));
        Assert.Contains("Region and Language", settings.Markup);
        Assert.Contains("Privacy Policy", settings.Markup);
        Assert.Contains("Terms of Service", settings.Markup);
        Assert.Contains("Credits", settings.Markup);

        var select = settings.FindComponent<MudSelect<string>>();
        // Raises ValueChanged directly instead of opening the list, as if "Norsk" had been picked.
        await settings.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync("Norsk"));
        Assert.Equal("Norsk", _context.Read("language"));

        await _answers.Add(new AnswerModel { UserId = deviceId, QuestionId = 1, OptionId = 1 });
        var community = _context.Render<SocialNetwork>();
        // The community page then uses Norwegian names: one answer to question 1 gives Symptomer
        // (100%).
        community.WaitForAssertion(() => Assert.Contains("Symptomer (100%)", community.Markup));
    }

    [Fact]
    public void The_learn_more_page_has_four_cards_with_logo_text_and_link()
    {
        var page = _context.Render<LearnMore>();

        Assert.Equal(4, page.FindAll(".mud-card").Count);
        Assert.Equal(4, page.FindAll(".mud-card img").Count);
        Assert.Equal(["https://www.iqair.com", "https://www.who.int/health-topics/air-pollution", "https://www.who.int/tools/air-quality-standards", "https://dashboards.sdgindex.org/map"],
            page.FindAll(".mud-card a").Select(a => a.GetAttribute("href")));
        Assert.Contains("Meteorological data from MET Nordic Services", page.Markup);
    }

    [Fact]
    public void The_menu_has_one_entry_per_menu_string()
    {
        var layout = _context.Render<MainLayout>();

        // Expects five menu entries, each checked by its link and its trimmed text, in this order.
        Assert.Equal([("/", "Home"), ("/map", "Map"), ("/community", "Community"), ("/settings", "Settings"), ("/learnmore", "Learn More")],
            layout.FindAll(".mud-nav-link").Select(a => (a.GetAttribute("href")!, a.TextContent.Trim())));
    }
}
