/*
 * Tests bundle bootstrap, the strategy catalog fallback, persistence of the game and ipset filter
 * modes, and parsing of exclusion text. BypassRig supplies the paths, settings and services each
 * test works on.
 */
using Detour.Models.Zapret;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Bypass;

public sealed class BundleAndFilterTests
{
    [Fact]
    public void BootstrapLaysOutTheBundleAndKeepsUserChangedFiles()
    {
        using var rig = new BypassRig();
        rig.Settings.Update(s => s.BypassExcludeDomains = ["bank.example"]);

        rig.Bootstrap.EnsureInitialized();

        Assert.True(File.Exists(rig.Paths.StrategiesCatalogFile));
        Assert.True(File.Exists(rig.Paths.IpsetAllFile));
        // Bootstrap writes the user exclude list from the BypassExcludeDomains setting.
        Assert.Equal("bank.example", File.ReadAllText(rig.Paths.ListExcludeUserFile));
        Assert.Contains(rig.Strategies.GetStrategies(), s => s.Id == "general");

        var generalList = Path.Combine(rig.Paths.ListsDirectory, "list-general.txt");
        File.WriteAllText(generalList, "my.example");
        File.Delete(rig.Paths.StrategiesCatalogFile);
        // A second bootstrap restores the deleted catalog but leaves the edited list-general.txt
        // as the user wrote it.
        new ZapretBootstrapService(rig.Paths, rig.ExcludeList).EnsureInitialized();

        Assert.Equal("my.example", File.ReadAllText(generalList));
        Assert.True(File.Exists(rig.Paths.StrategiesCatalogFile));
    }

    [Fact]
    public void CatalogFallsBackToTheBundledOneWhenTheDataCopyIsMissingOrBroken()
    {
        using var rig = new BypassRig();
        Assert.Contains(rig.Strategies.GetStrategies(), s => s.Id == "general");

        Directory.CreateDirectory(rig.Paths.DataRoot);
        // A malformed data copy of the catalog still yields the bundled strategies, including
        // general.
        File.WriteAllText(rig.Paths.StrategiesCatalogFile, "{ not json");

        Assert.Contains(rig.Strategies.GetStrategies(), s => s.Id == "general");
    }

    [Fact]
    public void FilterModesSurviveAReloadAndLoadedRestoresTheList()
    {
        using var rig = new BypassRig();
        rig.Bootstrap.EnsureInitialized();
        var original = File.ReadAllText(rig.Paths.IpsetAllFile);

        rig.FilterModes.SetGameFilterMode(GameFilterMode.TcpOnly);
        rig.FilterModes.SetIpsetMode(IpsetFilterMode.None);
        // A new settings service over new paths reads the modes set through the rig, so they were
        // written to disk.
        var reloaded = new ZapretSettingsService(new ZapretPaths());
        Assert.Equal(GameFilterMode.TcpOnly, reloaded.GetGameFilterMode());
        Assert.Equal(IpsetFilterMode.None, reloaded.GetIpsetMode());

        reloaded.SetIpsetMode(IpsetFilterMode.Any);
        Assert.Equal(IpsetFilterMode.Any, rig.FilterModes.GetIpsetMode());
        // Any empties the ipset-all file; Loaded later puts back the exact text read before the
        // modes were changed.
        Assert.Equal(string.Empty, File.ReadAllText(rig.Paths.IpsetAllFile));

        reloaded.SetIpsetMode(IpsetFilterMode.Loaded);
        reloaded.SetGameFilterMode(GameFilterMode.Disabled);
        Assert.Equal(IpsetFilterMode.Loaded, rig.FilterModes.GetIpsetMode());
        Assert.Equal(original, File.ReadAllText(rig.Paths.IpsetAllFile));
        Assert.Equal(GameFilterMode.Disabled, rig.FilterModes.GetGameFilterMode());
    }

    [Fact]
    public void ExclusionTextIsNormalisedToBareHosts()
    {
        var hosts = DomainListFormatter.Parse("https://WWW.Bank.example/login?x=1\n*.gov.example, .shop.example;www.bank.example\n\n");

        Assert.Equal(["www.bank.example", "gov.example", "shop.example"], hosts);
    }
}
