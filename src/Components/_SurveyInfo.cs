/*
 * Renders the survey introduction card: a title, three paragraphs of localized text and a
 * full-width start button. Clicking the button first writes the seen flag to localStorage and only
 * then invokes OnClose. As a result, IsFirstTimeSurveyAsync already returns false by the time the
 * parent reacts.
 */
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Components;

/// <summary>
/// Shown once before the first survey. The start button records that the info was seen, then
/// tells the page through OnClose.
/// </summary>
public class _SurveyInfo : ComponentBase
{
    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = default!;
    [Inject] private LocalStorageService LocalStorageService { get; set; } = default!;

    [Parameter]
    public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-2 ml-2 mr-5 border bg-gray-100 rounded-lg p-4 max-w-screen-sm");
        // The sequence numbers 2 to 5 belong to the outer tree. The numbers used inside AddText
        // start again at 0 within each region.
        AddText(builder, 2, Typo.h6, "SurveyInfoTitle");
        AddText(builder, 3, Typo.body2, "SurveyInfoText1");
        AddText(builder, 4, Typo.body2, "SurveyInfoText2");
        AddText(builder, 5, Typo.body2, "SurveyInfoText3");

        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "FullWidth", true);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Class", "mt-4");
        // Passing this as the receiver makes Blazor re-render this component after the click has
        // been handled.
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSurvey));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Localizer["StartSurveyBtn"].Value)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The region scopes the fragment's numbers, so each call needs only its own sequence.
    /// </summary>
    private void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        builder.AddComponentParameter(2, "Class", "mb-2");
        // pre-line keeps the line breaks written in the resource texts and collapses other runs of
        // whitespace.
        builder.AddComponentParameter(3, "Style", "white-space: pre-line");
        // The key is captured by the fragment, so the text is looked up in the current culture
        // each time the fragment renders.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, Localizer[key].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private async Task StartSurvey()
    {
        // The flag is stored before OnClose, so a parent that reads it straight away finds the
        // info already marked as seen.
        await LocalStorageService.SetSurveyInfoSeenAsync();
        await OnClose.InvokeAsync();
    }
}
