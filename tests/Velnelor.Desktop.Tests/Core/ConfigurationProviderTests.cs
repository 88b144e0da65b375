using Microsoft.Extensions.Logging.Abstractions;
using Velnelor.Desktop.Core.Configuration;

namespace Velnelor.Desktop.Tests.Core;

/// <summary>
/// Configuration providers layer and override: the JSON file provider reads nested settings as
/// colon keys and picks up a changed file, and the environment provider stacks appsettings.json, the
/// environment file and the user file so that a later layer's value wins.
/// </summary>
public class ConfigurationProviderTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "velnelor-config-" + Guid.NewGuid().ToString("N"));

    public ConfigurationProviderTests() => Directory.CreateDirectory(_folder);

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private string Write(string fileName, string json)
    {
        var path = Path.Combine(_folder, fileName);
        File.WriteAllText(path, json);
        return path;
    }

    [Fact]
    public async Task JsonFileProviderLoadsNestedKeysAndReloadsChanges()
    {
        var path = Write("appsettings.json",
            """{ "Velnelor": { "Api": { "Host": "http://127.0.0.1:5080", "PingTimeoutMs": 3000 }, "Hosts": [ "a", "b" ] } }""");
        var provider = new JsonFileConfigurationProvider(NullLogger<JsonFileConfigurationProvider>.Instance, path, "JsonFile", 100, watchForChanges: false, isReadOnly: true);
        var changes = 0;
        provider.DataChanged += (_, _) => changes++;

        Assert.True(await provider.InitializeAsync());
        var loaded = await provider.LoadAsync();
        Assert.Equal("http://127.0.0.1:5080", loaded["Velnelor:Api:Host"]);
        Assert.Equal("3000", loaded["Velnelor:Api:PingTimeoutMs"]);
        Assert.Equal("b", loaded["Velnelor:Hosts:1"]);

        // A change made outside the provider is picked up on reload and reported once.
        Write("appsettings.json", """{ "Velnelor": { "Api": { "Host": "http://127.0.0.1:5081" } } }""");
        await provider.ReloadAsync();
        Assert.Equal(1, changes);
        Assert.Equal("http://127.0.0.1:5081", (await provider.LoadAsync())["Velnelor:Api:Host"]);
    }

    [Fact]
    public async Task LaterConfigurationLayersOverrideEarlierOnes()
    {
        Write("appsettings.json",
            """{ "Velnelor": { "Api": { "Host": "http://127.0.0.1:5080", "PingTimeoutMs": 3000 } }, "LogLevel": "Information" }""");
        Write("appsettings.qa.json", """{ "Velnelor": { "Api": { "Host": "http://127.0.0.1:5081" } } }""");
        Write("appsettings.qa.user.json", """{ "Velnelor": { "Api": { "PingTimeoutMs": 100 } } }""");
        var provider = new EnvironmentSpecificConfigurationProvider(
            NullLogger<EnvironmentSpecificConfigurationProvider>.Instance, NullLoggerFactory.Instance, _folder);

        var configuration = await provider.GetEnvironmentConfigurationAsync("qa");

        Assert.Contains("qa", provider.SupportedEnvironments);
        // The environment file beats the base file, the user file beats both, and keys no later
        // layer sets keep the base value.
        Assert.Equal("http://127.0.0.1:5081", configuration["Velnelor:Api:Host"]);
        Assert.Equal("100", configuration["Velnelor:Api:PingTimeoutMs"]);
        Assert.Equal("Information", configuration["LogLevel"]);
    }

    [Fact]
    public async Task TheConfigurationServiceRebindsItsSettingsWhenTheFileChanges()
    {
        // The service reads appsettings.json beside the program.
        var path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        File.WriteAllText(path, """{ "Velnelor": { "Features": { "ShowDevTools": false } } }""");
        try
        {
            using var service = new ModernConfigurationService(NullLogger<ModernConfigurationService>.Instance);
            var changed = new TaskCompletionSource();
            service.ConfigurationChanged += (_, _) => changed.TrySetResult();
            // A missing key has no value, whatever the type asked for.
            Assert.Null(await service.GetAsync<string>("Velnelor:Missing"));
            Assert.Null(await service.GetAsync<FeatureSettings>("Velnelor:Missing"));

            File.WriteAllText(path, """{ "Velnelor": { "Features": { "ShowDevTools": true } } }""");

            await changed.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(service.VelnelorConfig.Features.ShowDevTools);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
