/*
 * Renders the settings page in C# through BuildRenderTree instead of Razor markup. The page has a
 * title, a group of expansion panels and a credits card linking three external data sources. The
 * panels hold a locale picker plus about, privacy and terms texts. All visible text except the
 * "GUID: " label and the " - " separators comes from the string localizer, looked up inside the
 * render fragments each time they run. OnInitializedAsync loads a device identifier into the guid
 * field, which the privacy panel shows, and the locale panel's callback makes the page render
 * again so every localized string is fetched anew.
 */
using Jalraro.Shared.Components;
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Pages
{
    /// <summary>
    /// Because the class is plain C# with no Razor directive, this attribute is what lets the
    /// router serve it as a page at /settings.
    /// </summary>
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        [Inject] private CultureService CultureService { get; set; } = default!;
        [Inject] private IStringLocalizer<Jalraro.Shared.Resources.Strings> Localizer { get; set; } = default!;
        /// <summary>
        /// Supplies the device identifier read once in OnInitializedAsync.
        /// </summary>
        [Inject] private LocalStorageService LocalStorageService { get; set; } = default!;

        /// <summary>
        /// Stays null until GetDeviceIdAsync completes; the privacy panel reads it at render time,
        /// so it shows whatever value is present when a render runs.
        /// </summary>
        string guid;

        /// <summary>
        /// Sequence numbers are hard-coded literals so the diff can match frames between renders;
        /// computing them at run time would make every render look like new content. Gaps such as
        /// 3, 15 and 24 are allowed because the numbers only need to stay fixed and increase
        /// through the code.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle puts this localized text in the browser's document title, not in the page
            // body.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, Localizer["SettingsTitle"].Value)));
            builder.CloseComponent();

            // Every other section is a child of this medium-width container, so the panels and the
            // credits card share its width and padding.
            builder.OpenComponent<MudContainer>(4);
            builder.AddComponentParameter(5, "MaxWidth", MaxWidth.Medium);
            builder.AddComponentParameter(6, "Class", "p-4");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudExpansionPanels>(8);
                // With MultiExpansion on, opening one panel leaves the others open rather than
                // collapsing them.
                container.AddComponentParameter(9, "MultiExpansion", true);
                container.AddComponentParameter(10, "Dense", true);
                container.AddComponentParameter(11, "Class", "bg-gray-200");
                container.AddAttribute(12, "ChildContent", (RenderFragment)(panels =>
                {
                    panels.OpenComponent<_Locale>(13);
                    // Passing this as the receiver ties the callback to this component, so Blazor
                    // also re-renders it after HandleLanguageChanged's task completes.
                    panels.AddComponentParameter(14, "OnLanguageChangedCallback",
                        EventCallback.Factory.Create<string>(this, HandleLanguageChanged));
                    panels.CloseComponent();

                    // Each text panel follows one pattern: a localized heading in Text and a
                    // padded body1 MudText holding the matching "...Content" string.
                    panels.OpenComponent<MudExpansionPanel>(16);
                    panels.AddComponentParameter(17, "Text", Localizer["AboutJalraro"].Value);
                    panels.AddAttribute(18, "ChildContent", (RenderFragment)(about =>
                    {
                        about.OpenComponent<MudText>(19);
                        about.AddComponentParameter(20, "Class", "p-4");
                        about.AddComponentParameter(21, "Typo", Typo.body1);
                        about.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(23, Localizer["AboutJalraroContent"].Value)));
                        about.CloseComponent();
                    }));
                    panels.CloseComponent();

                    panels.OpenComponent<MudExpansionPanel>(25);
                    panels.AddComponentParameter(26, "Text", Localizer["PrivacyPolicy"].Value);
                    panels.AddAttribute(27, "ChildContent", (RenderFragment)(privacy =>
                    {
                        privacy.OpenComponent<MudText>(28);
                        privacy.AddComponentParameter(29, "Class", "p-4");
                        privacy.AddComponentParameter(30, "Typo", Typo.body1);
                        privacy.AddAttribute(31, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(32, Localizer["PrivacyPolicyContent"].Value)));
                        privacy.CloseComponent();

                        // A second MudText in the privacy panel shows the device identifier below
                        // the policy text, with no padding class of its own.
                        privacy.OpenComponent<MudText>(34);
                        privacy.AddAttribute(35, "ChildContent", (RenderFragment)(text =>
                        {
                            // The label is a literal and stays the same in every language, unlike
                            // the rest of the page.
                            text.AddContent(36, "GUID: ");
                            // guid may still be null on the first render; adding a null string
                            // produces empty text instead of failing, so only the label shows
                            // until the identifier arrives.
                            text.AddContent(37, guid);
                        }));
                        privacy.CloseComponent();
                    }));
                    panels.CloseComponent();

                    panels.OpenComponent<MudExpansionPanel>(39);
                    panels.AddComponentParameter(40, "Text", Localizer["TermsOfService"].Value);
                    panels.AddAttribute(41, "ChildContent", (RenderFragment)(terms =>
                    {
                        terms.OpenComponent<MudText>(42);
                        terms.AddComponentParameter(43, "Class", "p-4");
                        terms.AddComponentParameter(44, "Typo", Typo.body1);
                        terms.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(46, Localizer["TermsOfServiceContent"].Value)));
                        terms.CloseComponent();
                    }));
                    panels.CloseComponent();
                }));
                container.CloseComponent();

                // The credits card follows the panels inside the same container, with a bold h5
                // header and a list of attribution items.
                container.OpenComponent<MudCard>(48);
                container.AddComponentParameter(49, "Class", "p-4");
                container.AddAttribute(50, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(51);
                    card.AddAttribute(52, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(53);
                        header.AddComponentParameter(54, "Typo", Typo.h5);
                        header.AddComponentParameter(55, "Class", "font-bold");
                        header.AddAttribute(56, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(57, Localizer["CreditsTitle"].Value)));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(59);
                    card.AddAttribute(60, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(61);
                        content.AddComponentParameter(62, "Typo", Typo.body1);
                        content.AddAttribute(63, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(64, Localizer["CreditsDescription"].Value)));
                        content.CloseComponent();

                        // Each credit item is a link with a localized name, followed by " - " and
                        // a localized description, all inside one body1 MudText so they read as
                        // one line.
                        content.OpenComponent<MudItem>(66);
                        content.AddAttribute(67, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(68);
                            item.AddComponentParameter(69, "Typo", Typo.body1);
                            item.AddAttribute(70, "ChildContent", (RenderFragment)(text =>
                            {
                                text.OpenComponent<MudLink>(71);
                                text.AddComponentParameter(72, "Href", "https://www.geoapify.com");
                                // Target "_blank" opens the credited site in a new browser tab, so
                                // the user stays on the settings page.
                                text.AddComponentParameter(73, "Target", "_blank");
                                text.AddComponentParameter(74, "Color", Color.Primary);
                                text.AddAttribute(75, "ChildContent", (RenderFragment)(link =>
                                    link.AddContent(76, Localizer["Geoapify"].Value)));
                                text.CloseComponent();
                                text.AddContent(77, " - ");
                                text.AddContent(78, Localizer["GeoapifyDescription"].Value);
                            }));
                            item.CloseComponent();
                        }));
                        content.CloseComponent();

                        // Same layout as the previous item, for the second data source.
                        content.OpenComponent<MudItem>(80);
                        content.AddAttribute(81, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(82);
                            item.AddComponentParameter(83, "Typo", Typo.body1);
                            item.AddAttribute(84, "ChildContent", (RenderFragment)(text =>
                            {
                                text.OpenComponent<MudLink>(85);
                                text.AddComponentParameter(86, "Href", "https://www.met.no");
                                text.AddComponentParameter(87, "Target", "_blank");
                                text.AddComponentParameter(88, "Color", Color.Primary);
                                text.AddAttribute(89, "ChildContent", (RenderFragment)(link =>
                                    link.AddContent(90, Localizer["MetNo"].Value)));
                                text.CloseComponent();
                                text.AddContent(91, " - ");
                                text.AddContent(92, Localizer["MetNoDescription"].Value);
                            }));
                            item.CloseComponent();
                        }));
                        content.CloseComponent();

                        // Same layout again, for the third and last data source.
                        content.OpenComponent<MudItem>(94);
                        content.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(96);
                            item.AddComponentParameter(97, "Typo", Typo.body1);
                            item.AddAttribute(98, "ChildContent", (RenderFragment)(text =>
                            {
                                text.OpenComponent<MudLink>(99);
                                text.AddComponentParameter(100, "Href", "https://api.waqi.info");
                                text.AddComponentParameter(101, "Target", "_blank");
                                text.AddComponentParameter(102, "Color", Color.Primary);
                                text.AddAttribute(103, "ChildContent", (RenderFragment)(link =>
                                    link.AddContent(104, Localizer["WAQI"].Value)));
                                text.CloseComponent();
                                text.AddContent(105, " - ");
                                text.AddContent(106, Localizer["WAQIDescription"].Value);
                            }));
                            item.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once when this await first yields and again after the method completes,
        /// so the identifier appears on that later render without an explicit StateHasChanged.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The identifier is read once per component instance; navigating back to the page
            // creates a new instance and reads it again.
            guid = await LocalStorageService.GetDeviceIdAsync();
        }

        private async Task HandleLanguageChanged(string language)
        {
            // Queues a render so every Localizer lookup in BuildRenderTree runs again, which is
            // how new strings appear if the current culture has changed.
            StateHasChanged();
            // Awaiting an already-completed task continues synchronously, so the handler finishes
            // in the same call that queued the render.
            await Task.CompletedTask;
        }
    }
}
