extern alias server;
extern alias standin;

using Bunit;
using Dapper;
using Jalraro.Shared.Models;
using Jalraro.Web;
using Jalraro.Web.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Jalraro.Tests;

/// <summary>
/// The backend and the outside data stand-in in process, the backend on the database that
/// .ci/run creates with db/setup.sh jalraro_test.
/// </summary>
public static class Hosts
{
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("JALRARO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=jalraro_test;Username=jalraro;Password=jalraro";

    public static readonly WebApplicationFactory<server::Program> Backend = new WebApplicationFactory<server::Program>()
        .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Jalraro", ConnectionString));

    public static readonly WebApplicationFactory<standin::Program> StandIn = new();

    public static ConfigurationModel Configuration => new() { ConnectionString = ConnectionString };

    /// <summary>
    /// Empties what the tests write, so counts start from zero.
    /// </summary>
    public static void ResetData()
    {
        using var connection = new NpgsqlConnection(ConnectionString);
        connection.Execute("TRUNCATE answer, air_quality_perception RESTART IDENTITY");
    }
}

/// <summary>
/// Tests that write to the test database run one at a time.
/// </summary>
[CollectionDefinition("db", DisableParallelization = true)]
public class DbCollection;

/// <summary>
/// A bunit context with the services the web program registers, its clients answered by the
/// in-process backend and stand-in, and localStorage and geolocation set up in JS interop.
/// </summary>
public class PageContext : BunitContext
{
    public PageContext(HttpMessageHandler? outsideData = null)
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.SetupVoid("localStorage.setItem", _ => true).SetVoidResult();
        JSInterop.AddInvocationHandler(new LocalStorage(this));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Api:Main"] = "http://localhost/",
            ["Api:Waqi"] = "http://localhost/",
            ["Api:Yr"] = "http://localhost/weatherapi/locationforecast/2.0/",
            ["Api:Geoapify"] = "http://localhost/v1/geocode/",
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddJalraroServices(configuration);
        Services.AddHttpClient("Main").ConfigurePrimaryHttpMessageHandler(() => Hosts.Backend.Server.CreateHandler());
        foreach (var api in new[] { "Waqi", "Yr", "Geoapify" })
        {
            Services.AddHttpClient(api).ConfigurePrimaryHttpMessageHandler(() => outsideData ?? Hosts.StandIn.Server.CreateHandler());
        }
    }

    private readonly Dictionary<string, string> _storage = new();

    /// <summary>
    /// What the page reads back from localStorage: the last value it wrote, else the stored one.
    /// </summary>
    public string? Read(string key) => Stored(key).LastOrDefault() ?? _storage.GetValueOrDefault(key);

    public void Store(string key, string value) => _storage[key] = value;

    private sealed class LocalStorage(PageContext context)
        : JSRuntimeInvocationHandlerBase<string?>(i => i.Identifier == "localStorage.getItem", false)
    {
        protected override Task<string?> HandleAsync(JSRuntimeInvocation invocation)
        {
            _ = base.HandleAsync(invocation);
            return Task.FromResult(context.Read((string)invocation.Arguments[0]!));
        }
    }

    /// <summary>
    /// A device that has accepted the terms and seen the survey info.
    /// </summary>
    public string KnownDevice(double latitude = 59.91, double longitude = 10.75, bool surveyInfoSeen = true)
    {
        var deviceId = Guid.NewGuid().ToString();
        Store("deviceId", deviceId);
        Store("termsAccepted", "true");
        if (surveyInfoSeen)
        {
            Store("surveyInfoSeen", "true");
        }
        GrantPosition(latitude, longitude);
        return deviceId;
    }

    public void GrantPosition(double latitude, double longitude) =>
        JSInterop.Setup<LocationService.Position>("jalraro.getLocation").SetResult(new(latitude, longitude));

    public IEnumerable<string?> Stored(string key) => JSInterop.Invocations["localStorage.setItem"]
        .Where(i => (string?)i.Arguments[0] == key).Select(i => (string?)i.Arguments[1]);
}
