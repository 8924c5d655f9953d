/*
 * Tests settings loading: defaults and version 6 for a new file, migration of a version 4 file,
 * backup and defaults for malformed JSON, and hiding the Telegram secret in support exports.
 */
using System.Text.Json.Nodes;
using Detour.Services.App;
using Detour.Tests.TestSupport;

namespace Detour.Tests.App;

public sealed class SettingsTests
{
    [Fact]
    public void FreshSettingsGetTheMigratedDefaultsAndSavedChoicesReloadUnmigrated()
    {
        using var data = new TestDataFolder();
        var first = new AppSettingsService();
        var fresh = first.Get();
        Assert.True(fresh.CheckUpdatesOnStartup);
        Assert.True(fresh.HotkeysEnabled);
        Assert.Equal(6, fresh.SettingsVersion);

        first.Update(s =>
        {
            s.HotkeyStartBypass = "Ctrl+Shift+F1";
            s.CheckUpdatesOnStartup = false;
        });

        // A second service reads the saved file, and the saved false for CheckUpdatesOnStartup
        // survives, so the migration defaults are not applied again.
        var reloaded = new AppSettingsService().Get();

        Assert.Equal("Ctrl+Shift+F1", reloaded.HotkeyStartBypass);
        Assert.False(reloaded.CheckUpdatesOnStartup);
    }

    [Fact]
    public void OldFileIsMigratedAndStamped()
    {
        using var data = new TestDataFolder();
        var path = Path.Combine(data.Root, "settings.json");
        File.WriteAllText(path, """{ "SettingsVersion": 4, "LastStrategyId": "general", "BypassExcludeDomains": null }""");

        var settings = new AppSettingsService().Get();

        // Migration fills the null exclude list and the update-check default, and the raised
        // version number is also written back to the file.
        Assert.Equal(6, settings.SettingsVersion);
        Assert.NotNull(settings.BypassExcludeDomains);
        Assert.True(settings.CheckUpdatesOnStartup);
        Assert.Equal(6, (int)JsonNode.Parse(File.ReadAllText(path))!["SettingsVersion"]!);
    }

    [Fact]
    public void MalformedFileIsBackedUpAndReplacedByDefaults()
    {
        using var data = new TestDataFolder();
        File.WriteAllText(Path.Combine(data.Root, "settings.json"), "{ not json");

        var settings = new AppSettingsService().Get();

        Assert.Null(settings.LastStrategyId);
        // Exactly one settings.json.bak-* copy is left, and defaults, with no last strategy,
        // replace the broken file.
        Assert.Single(Directory.GetFiles(data.Root, "settings.json.bak-*"));
    }

    [Fact]
    public void SupportExportHidesTheTelegramSecret()
    {
        using var data = new TestDataFolder();
        var service = new AppSettingsService();
        service.Update(s => s.TelegramProxySecret = "00112233445566778899aabbccddeeff");

        var export = service.ExportJsonForSupport();

        // The export leaves the secret out while the stored value stays unchanged.
        Assert.DoesNotContain("00112233445566778899aabbccddeeff", export);
        Assert.Equal("00112233445566778899aabbccddeeff", service.Get().TelegramProxySecret);
    }
}
