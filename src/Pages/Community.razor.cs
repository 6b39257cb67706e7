/*
 * Renders a community statistics page: a MudBlazor container with four sections for the
 * most-answered days, the most-answered months, the most-chosen options, and a pie chart of
 * answers by category. The render tree is built by hand with RenderTreeBuilder, and each section
 * reads one list field at render time. The chart options are set in OnInitialized, before the
 * first render. After the first render, the component reads the stored language, maps it to a
 * culture code and calls four API methods in turn. It keeps the data from each call that succeeds,
 * shows a snackbar for each failure, then re-renders once.
 */
using Jalraro.Shared.Api;
using Jalraro.Shared.Models;
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Pages;

[Route("/community")]

public class SocialNetwork : ComponentBase
{
    [Inject] CultureService CultureService { get; set; }
    [Inject] LocalStorageService LocalStorageService { get; set; }
    [Inject] IStringLocalizer<Strings> Localizer { get; set; }
    [Inject] ApiService ApiService { get; set; }
    [Inject] ISnackbar Snackbar { get; set; }

    /// <summary>
    /// These lists start empty, so the first render shows card headers with no lines and an empty
    /// chart until OnAfterRenderAsync fills them.
    /// </summary>
    private List<MostAnsweredDays> MostAnsweredDays = new();
    private List<MostAnsweredMonths> MostAnsweredMonths = new();
    private List<AnswerStatisticsByCategory> AnswerStatisticsByCategory = new();
    private List<MostChosenOption> MostChosenOptions = new();

    /// <summary>
    /// This is overwritten before the category and option calls use it. The default only remains if
    /// reading or mapping the language throws, and then none of the API calls run.
    /// </summary>
    private string cultureCode = "en";

    /// <summary>
    /// This instance is replaced in BuildOptions during OnInitialized; the initial value only keeps
    /// the field non-null.
    /// </summary>
    private ChartOptions _options = new();

    /// <summary>
    /// The chart (through ChartPalette) and the hand-built legend both use this list, so slice i
    /// and legend dot i come from the same colours. The legend wraps by index, so with 12
    /// categories the eleventh (i = 10) gets the first colour again.
    /// </summary>
    private readonly string[] PieColors = new[]
    {
        "#3366CC", "#DC3912", "#FF9900", "#109618", "#990099",
        "#3B3EAC", "#0099C6", "#DD4477", "#66AA00", "#B82E2E"
    };

    /// <summary>
    /// Sequence numbers only need to be unique within one builder call. Each nested RenderFragment
    /// starts again at 0, which is why numbering restarts inside every section.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "Class", "p-6");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildSections);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each section is a separate fragment wrapped in a MudItem with top margin. Their order here
    /// is the order they appear on the page.
    /// </summary>
    private void BuildSections(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "Class", "mt-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildMostAnsweredDays);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddAttribute(4, "Class", "mt-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildMostAnsweredMonths);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(6);
        builder.AddAttribute(7, "Class", "mt-4");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildMostChosenOptions);
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(9);
        builder.AddAttribute(10, "Class", "mt-4");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildCategoryDistribution);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each line is the date in yyyy-MM-dd form, the count, then the localized label. For example,
    /// a TotalResponses of 12 gives the date, " - 12 ", and then the label.
    /// </summary>
    private void BuildMostAnsweredDays(RenderTreeBuilder builder) =>
        BuildListCard(builder, "📅 " + Localizer["MostAnsweredDaysTitle"],
            MostAnsweredDays.Select(day => $"{day.ResponseDate:yyyy-MM-dd} - {day.TotalResponses} {Localizer["ResponsesLabel"]}"));

    private void BuildMostAnsweredMonths(RenderTreeBuilder builder) =>
        BuildListCard(builder, "📆 " + Localizer["MostAnsweredMonthsTitle"],
            MostAnsweredMonths.Select(month => $"{month.ResponseMonth:yyyy-MM} - {month.TotalResponses} {Localizer["ResponsesLabel"]}"));

    /// <summary>
    /// The days and months sections share this method. The lines sequence is a lazy Select, so it
    /// is enumerated only when the card content fragment renders.
    /// </summary>
    private static void BuildListCard(RenderTreeBuilder builder, string title, IEnumerable<string> lines)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(header => AddText(header, Typo.h6, title)));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(2);
            card.AddAttribute(3, "Class", "mt-1 pt-0");
            card.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                // An empty sequence leaves a card that has only its header.
                foreach (var line in lines)
                {
                    AddText(content, Typo.subtitle2, line);
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each option becomes two full-width rows in a three-column grid: the question in subtitle2,
    /// then the chosen value in subtitle1. The loop reuses sequence numbers 5–8 on every pass, and
    /// Blazor accepts this for repeated content.
    /// </summary>
    private void BuildMostChosenOptions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            AddText(card, Typo.h6, "🏆 " + Localizer["MostChosenOptions"]);

            // AddText used sequence numbers 0–2 in this builder, so the numbering here continues
            // at 3.
            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "m-2 grid grid-cols-3 border-solid");
            foreach (var option in MostChosenOptions)
            {
                card.OpenElement(5, "div");
                card.AddAttribute(6, "class", "col-span-3 mt-5");
                AddText(card, Typo.subtitle2, option.Question);
                card.CloseElement();

                card.OpenElement(7, "div");
                card.AddAttribute(8, "class", "col-span-3 ");
                AddText(card, Typo.subtitle1, option.Value);
                card.CloseElement();
            }
            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The chart's labels and legend are turned off in _options. The list below the chart is the
    /// only visible key, built from the same AnswerStatisticsByCategory order as the chart data.
    /// </summary>
    private void BuildCategoryDistribution(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddAttribute(1, "Class", "pa-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
        {
            AddText(paper, Typo.h6, "📊 " + Localizer["AnswerDistributionByCategory"]);

            paper.OpenElement(3, "div");
            paper.AddAttribute(4, "class", "flex justify-center");
            paper.OpenComponent<MudChart>(5);
            paper.AddAttribute(6, "ChartType", ChartType.Pie);
            // Percentage is cast to double because MudChart takes its InputData as a double array.
            paper.AddAttribute(7, "InputData", AnswerStatisticsByCategory.Select(c => (double)c.Percentage).ToArray());
            paper.AddAttribute(8, "InputLabels", AnswerStatisticsByCategory.Select(c => c.Category).ToArray());
            paper.AddAttribute(9, "ChartOptions", _options);
            paper.AddAttribute(10, "Width", "150px");
            paper.AddAttribute(11, "Height", "150px");
            paper.CloseComponent();
            paper.CloseElement();

            paper.OpenElement(12, "div");
            paper.AddAttribute(13, "class", "mt-4");
            for (var i = 0; i < AnswerStatisticsByCategory.Count; i++)
            {
                var item = AnswerStatisticsByCategory[i];
                // The modulo keeps the index inside the 10-entry palette for any number of
                // categories.
                var color = PieColors[i % PieColors.Length];

                paper.OpenElement(14, "div");
                paper.AddAttribute(15, "class", "flex items-center mb-1");
                paper.OpenElement(16, "div");
                paper.AddAttribute(17, "style", "width: 12px; height: 12px; background-color: " + color + "; border-radius: 50%; margin-right: 8px;");
                paper.CloseElement();
                // A category "Sports" with Percentage 25 renders as "Sports (25%)".
                AddText(paper, Typo.subtitle2, $"{item.Category} ({item.Percentage}%)");
                paper.CloseElement();
            }
            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This wraps plain text in a MudText with the given typography. It is static and is called
    /// from every section with the caller's builder.
    /// </summary>
    private static void AddText(RenderTreeBuilder builder, Typo typo, string text)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", typo);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(inner => inner.AddContent(0, text)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // This runs before the first render, so the chart receives the palette and hidden labels
        // from its first appearance.
        BuildOptions();
    }

    private void BuildOptions()
    {
        // ShowLabels and ShowLegend are false because BuildCategoryDistribution draws its own
        // coloured legend.
        _options = new ChartOptions
        {
            ShowLabels = false,
            ShowLegend = false,
            ChartPalette = this.PieColors
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The data is loaded only after the first render, so it is fetched once per component
        // instance.
        if (firstRender)
        {
            try
            {
                // A null stored language falls back to "English" before it is mapped to a culture
                // code.
                var cultureString = await LocalStorageService.GetLanguageAsync() ?? "English";
                cultureCode = CultureService.GetCultureCode(cultureString);

                // Get most answered days
                var mostAnsweredDaysResult = await ApiService.GetMostAnsweredDays();
                // A failed call only adds a snackbar. Its list keeps its previous contents, and
                // the remaining calls still run.
                if (!mostAnsweredDaysResult.Success)
                {
                    Snackbar.Add("Error fetching stats: " + mostAnsweredDaysResult.Message, Severity.Error);
                }

                if (mostAnsweredDaysResult.Success)
                {
                    MostAnsweredDays = mostAnsweredDaysResult.Data.ToList();
                }

                // Get most answered months
                var mostAnsweredMonthsResult = await ApiService.GetMostAnsweredMonth();
                if (!mostAnsweredMonthsResult.Success)
                {
                    Snackbar.Add("Error fetching stats: " + mostAnsweredMonthsResult.Message, Severity.Error);
                }

                if (mostAnsweredMonthsResult.Success)
                {
                    MostAnsweredMonths = mostAnsweredMonthsResult.Data.ToList();
                }

                // Get answer statistics by category
                var analyticsByCategory = await ApiService.GetAnswerStatisticsByCategory(cultureCode);
                if (!analyticsByCategory.Success)
                {
                    Snackbar.Add("Error fetching stats: " + analyticsByCategory.Message, Severity.Error);
                }

                if (analyticsByCategory.Success)
                {
                    AnswerStatisticsByCategory = analyticsByCategory.Data.ToList();
                }

                var mostChosenOptionsResult = await ApiService.GetMostChosenOptions(cultureCode);
                if (!mostChosenOptionsResult.Success)
                {
                    Snackbar.Add("Error fetching stats: " + mostChosenOptionsResult.Message, Severity.Error);
                }

                if (mostChosenOptionsResult.Success)
                {
                    MostChosenOptions = mostChosenOptionsResult.Data.ToList();
                }

                // One re-render covers all four results. If any await throws, this line is
                // skipped, and lists that were already assigned do not appear until something else
                // triggers a render.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Exceptions from any step are reported with the same prefix as API failures.
                Snackbar.Add("Error fetching stats: " + ex.Message, Severity.Error);
            }
        }
    }
}
