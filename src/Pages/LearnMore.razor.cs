/*
 * Renders a localized page at /learnmore: a MudBlazor container holding a heading and four link
 * cards. BuildRenderTree emits the container and heading, then calls RenderLinkCard once per
 * external resource, wrapping each call in its own region. Each card has an image, a paragraph
 * looked up in the localizer by resource key, and a link.
 */
using Jalraro.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Jalraro.Shared.Pages;

/// <summary>
/// The route attribute makes this class a routable page even though it has no Razor markup and
/// builds its render tree by hand.
/// </summary>
[Route("/learnmore")]
public class LearnMore : ComponentBase
{
    /// <summary>
    /// Dependency injection fills this before rendering. Both render methods read it inside child
    /// fragments.
    /// </summary>
    [Inject]
    private IStringLocalizer<Strings> Localizer { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match frames between renders.
    /// They must not come from counters or loops.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(2, "Class", "mx-auto mt-6 p-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(4);
            content.AddComponentParameter(5, "Typo", Typo.h5);
            content.AddComponentParameter(6, "GutterBottom", true);
            content.AddComponentParameter(7, "ChildContent", (RenderFragment)(heading =>
                heading.AddContent(8, Localizer["LearnMoreMenu"].Value)));
            content.CloseComponent();

            // Each region starts a fresh sequence-number scope. This lets every RenderLinkCard
            // call reuse numbers 0 through 22 without clashing with this method or with the other
            // cards.
            content.OpenRegion(9);
            RenderLinkCard(content, "images/ic-logo-iq-air-blue.svg", 80, "pb-2", "iqair",
                "LearnMoreLinkText1", "https://www.iqair.com", "WWW.IQAIR.COM");
            content.CloseRegion();

            content.OpenRegion(10);
            RenderLinkCard(content, "images/world-health-organization.svg", 80, "pb-2", "WHO",
                "LearnMoreLinkText2", "https://www.who.int/health-topics/air-pollution", "WWW.WHO.INT");
            content.CloseRegion();

            content.OpenRegion(11);
            RenderLinkCard(content, "images/world-health-organization.svg", 80, "pb-2", "WHO",
                "LearnMoreLinkText3", "https://www.who.int/tools/air-quality-standards", "WWW.WHO.INT");
            content.CloseRegion();

            content.OpenRegion(12);
            // This card uses a 100 pixel image and more bottom padding than the other three cards.
            RenderLinkCard(content, "images/susdevreplogo.svg", 100, "pb-4", "Sustainable dev report",
                "LearnMoreLinkText4", "https://dashboards.sdgindex.org/map", "DASHBOARDS.SDGINDEX.ORG");
            content.CloseRegion();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The fragments capture these parameters and run only when each child component renders. So
    /// textKey is looked up in the localizer at that point, not when this method returns.
    /// </summary>
    private void RenderLinkCard(RenderTreeBuilder builder, string imageSource, int imageSize, string imageClass,
        string imageAlt, string textKey, string linkUrl, string linkText)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", "mt-5 bg-[#e9e9e9]");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(3);
            card.AddComponentParameter(4, "ChildContent", (RenderFragment)(cardContent =>
            {
                cardContent.OpenComponent<MudImage>(5);
                cardContent.AddComponentParameter(6, "Class", imageClass);
                cardContent.AddComponentParameter(7, "Src", imageSource);
                // Width and Height get the same value, so each image is square, for example 80 by
                // 80 for the first three cards.
                cardContent.AddComponentParameter(8, "Width", (int?)imageSize);
                cardContent.AddComponentParameter(9, "Height", (int?)imageSize);
                cardContent.AddComponentParameter(10, "Alt", imageAlt);
                cardContent.CloseComponent();

                cardContent.OpenComponent<MudText>(11);
                cardContent.AddComponentParameter(12, "Typo", Typo.body2);
                cardContent.AddComponentParameter(13, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(14, Localizer[textKey].Value)));
                cardContent.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(15);
            card.AddComponentParameter(16, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudLink>(17);
                actions.AddComponentParameter(18, "Href", linkUrl);
                // "_blank" makes the browser open the link in a new tab or window, so this page
                // stays open.
                actions.AddComponentParameter(19, "Target", "_blank");
                actions.AddComponentParameter(20, "Typo", Typo.subtitle1);
                actions.AddComponentParameter(21, "ChildContent", (RenderFragment)(link =>
                    link.AddContent(22, linkText)));
                actions.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
