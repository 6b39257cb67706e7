/*
 * Renders a language picker inside an expansion panel, offering the display names from
 * CultureService.Languages. The picker shows English until the stored choice has loaded. A pick is
 * written to localStorage, then made the current culture, and only then passed to the parent
 * through OnLanguageChangedCallback, so the parent already sees the new culture when it reacts.
 */
using Jalraro.Shared.Resources;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Components;

/// <summary>
/// Language panel of the settings page. A pick is stored, made the current culture and handed to
/// the page.
/// </summary>
public class _Locale : ComponentBase
{
    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = default!;
    [Inject] private LocalStorageService LocalStorageService { get; set; } = default!;
    [Inject] private CultureService CultureService { get; set; } = default!;

    [Parameter]
    public EventCallback<string> OnLanguageChangedCallback { get; set; }

    /// <summary>
    /// Stays "English" when nothing has been stored yet.
    /// </summary>
    private string language = "English";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudExpansionPanel>(0);
        builder.AddComponentParameter(1, "Text", Localizer["RegionLanguageTitle"].Value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudSelect<string>>(3);
            panel.AddComponentParameter(4, "Label", Localizer["ChooseYourLanguage"].Value);
            panel.AddComponentParameter(5, "Value", language);
            // Value is not two-way bound, so ChangeLanguage must assign the field itself, or the
            // select would fall back to the old value on the next render.
            panel.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, ChangeLanguage));
            panel.AddComponentParameter(7, "Variant", Variant.Outlined);
            panel.AddAttribute(8, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var name in CultureService.Languages.Keys)
                {
                    // The same sequence numbers repeat for every item, as in a Razor loop.
                    items.OpenComponent<MudSelectItem<string>>(9);
                    items.AddComponentParameter(10, "Value", name);
                    items.CloseComponent();
                }
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // A null result means no language was ever chosen, so the default is kept.
        language = await LocalStorageService.GetLanguageAsync() ?? language;
    }

    private async Task ChangeLanguage(string newLanguage)
    {
        language = newLanguage;
        await LocalStorageService.SetLanguageAsync(newLanguage);
        CultureService.SetCulture(newLanguage);
        await OnLanguageChangedCallback.InvokeAsync(newLanguage);
    }
}
