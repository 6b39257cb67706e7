using Jalraro.Shared.Pages;
using Jalraro.Web;
using Jalraro.Web.Components;

var builder = WebApplication.CreateBuilder(args);

// Serves the referenced libraries' files (_content/MudBlazor/...) when run from the build output.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddJalraroServices(builder.Configuration);

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Home).Assembly);

app.Run();
