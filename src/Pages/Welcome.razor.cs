/*
 * Renders a consent page, reachable at two routes, that lists fixed terms of use above an accept
 * button. Pressing the button records acceptance in local storage and then forces a full reload of
 * the root page.
 */
using Jalraro.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Jalraro.Shared.Pages;

[Route("/welcome")]
[Route("/firstsettings")]
public class Welcome : ComponentBase
{
    /// <summary>
    /// Shown in this order, one list item per entry; the array is static, so every instance of the
    /// page shares it.
    /// </summary>
    private static readonly string[] Terms =
    {
        "A unique anonymous ID (GUID) is created for me.",
        "My survey answers (including free text) are stored securely at ZALDETIA in Norway.",
        "The data will only be used for research purposes and will not be shared or displayed otherwise.",
        "No personal information is collected.",
        "I may choose to share my local air quality index using GPS and add a smiley to indicate how I feel about it."
    };

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    [Inject]
    private LocalStorageService LocalStorageService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "p-6 m-6");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(3);
            paper.AddComponentParameter(4, "Typo", Typo.h5);
            paper.AddComponentParameter(5, "GutterBottom", true);
            paper.AddAttribute(6, "ChildContent", Text("Welcome to JALRARO"));
            paper.CloseComponent();

            paper.OpenComponent<MudText>(7);
            paper.AddComponentParameter(8, "Typo", Typo.body1);
            paper.AddComponentParameter(9, "Class", "mt-4");
            paper.AddComponentParameter(10, "GutterBottom", true);
            paper.AddAttribute(11, "ChildContent", Text("By using this app, I accept that:"));
            paper.CloseComponent();

            paper.OpenComponent<MudList<object>>(12);
            paper.AddComponentParameter(13, "Dense", true);
            paper.AddComponentParameter(14, "Class", "mb-4");
            paper.AddAttribute(15, "ChildContent", (RenderFragment)(list =>
            {
                // Every list item reuses sequence numbers 16 to 20. Sequence numbers mark a
                // position in the source, not an item, so they stay constant across loop
                // iterations and the renderer pairs the items by their order.
                foreach (var term in Terms)
                {
                    list.OpenComponent<MudListItem<object>>(16);
                    list.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(18);
                        item.AddComponentParameter(19, "Typo", Typo.body2);
                        // foreach gives each iteration its own term variable, so every captured
                        // lambda shows its own entry rather than the last one.
                        item.AddAttribute(20, "ChildContent", Text(term));
                        item.CloseComponent();
                    }));
                    list.CloseComponent();
                }
            }));
            paper.CloseComponent();

            paper.OpenComponent<MudButton>(21);
            paper.AddComponentParameter(22, "Color", Color.Primary);
            // Created with this component as receiver, so the page re-renders after AcceptTerms
            // completes.
            paper.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptTerms));
            paper.AddComponentParameter(24, "Class", "mt-6");
            paper.AddAttribute(25, "ChildContent", Text("Accept Terms"));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a plain string as a RenderFragment so it can serve as child content for the Mud
    /// components.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    private async Task AcceptTerms()
    {
        // Awaited so the acceptance flag is saved before the full page reload that the true
        // argument to NavigateTo forces.
        await LocalStorageService.SetTermsAcceptedAsync();
        Navigation.NavigateTo("/", true);
    }
}
