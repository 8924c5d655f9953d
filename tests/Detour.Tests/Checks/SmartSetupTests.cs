/*
 * Runs quick fix and the bypass runner on a machine where preflight blocks. It checks that quick
 * fix stops after the environment check, with a summary built from the one blocking item. It also
 * checks that the error guide maps preflight messages to their tips, with the licence tip taking
 * priority.
 */
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Tests.Checks;

public sealed class SmartSetupTests
{
    [Fact]
    public async Task SmartSetupStopsAtTheEnvironmentChecksBlockingItems()
    {
        using var rig = new ChecksRig();
        var steps = new List<string>();

        var result = await rig.QuickFix.RunAsync(new SyncProgress<string>(steps.Add));

        Assert.False(result.Success);
        Assert.Null(result.Strategy);
        // Only the first step is reported, so nothing past the environment check ran.
        Assert.Equal([AppCopy.QuickFix.CheckingEnvironment], steps);
        var item = Assert.Single(rig.Preflight.RunChecks());
        // The summary is the fix heading, a newline, then "title: message" of the single blocking
        // item.
        Assert.Equal($"{AppCopy.QuickFix.FixBlockingIssues}{Environment.NewLine}{item.Title}: {item.Message}", result.Summary);
    }

    [Fact]
    public async Task TheErrorGuideMapsAPreflightMessageToItsTip()
    {
        using var rig = new ChecksRig();
        var guide = new ErrorGuideService();
        var refusal = await Assert.ThrowsAsync<PreflightException>(
            () => rig.Bypass.Runner.StartBypassAsync(rig.Bypass.Strategies.GetStrategies()[0]));

        // The runner's preflight refusal maps to the diagnostics tip.
        Assert.Equal(FeatureCopy.Errors.DiagnosticsTitle, guide.Resolve(refusal.Message)?.Title);

        // Several blocking lines: the subscription comes first, whatever the order.
        var several = new PreflightException(
        [
            new PreflightCheckResult("WinDivert", "Драйвер WinDivert не найден.", true),
            new PreflightCheckResult(AppCopy.SettingsUi.SectionLicense, "Trial ended", true),
        ]);
        Assert.Equal(new ErrorGuideItem(FeatureCopy.Errors.LicenseTitle, FeatureCopy.Errors.LicenseText, FeatureCopy.Errors.OpenLicense),
            guide.Resolve(several.Message));
        // A message the guide does not recognise gives no tip.
        Assert.Null(guide.Resolve("Disk full"));
    }
}
