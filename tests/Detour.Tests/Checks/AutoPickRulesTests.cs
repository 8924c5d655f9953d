/*
 * Checks the pure auto-pick rules with hand-built connectivity results: whether a scored result
 * meets the selected services, how a service's latency is shown, which targets a scope resolves
 * to, and the order in which strategies are tried. Reached builds a result in which every named
 * site succeeded with the given milliseconds and all other counters are zero.
 */
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.Zapret;

namespace Detour.Tests.Checks;

public sealed class AutoPickRulesTests
{
    private static ScoredConnectivityResult Reached(params (string Name, long Ms)[] sites) =>
        new(sites.Length, 0, 0, 0, 0, [.. sites.Select(s => new ConnectivityTestResult(s.Name, true, "", null, s.Ms))]);

    [Fact]
    public void AStrategyWorksWhenTheRequiredServicesOpen()
    {
        var all = AutoPickOptions.Default;
        var telegram = new AutoPickOptions { Services = [AutoPickServiceKind.Telegram] };
        var discordAndVideo = Reached(("Discord CDN", 100), ("YouTube video", 300), ("YouTube", 100));

        Assert.True(AutoPickTargetCatalog.MeetsRequirements(discordAndVideo, all, winwsStarted: true));
        // The same reached sites do not count when winws did not start.
        Assert.False(AutoPickTargetCatalog.MeetsRequirements(discordAndVideo, all, winwsStarted: false));
        // Discord and Telegram alone fall short of the default scope, which the first result met
        // with the YouTube entries present.
        Assert.False(AutoPickTargetCatalog.MeetsRequirements(Reached(("Discord", 100), ("Telegram", 80)), all, true));
        Assert.False(AutoPickTargetCatalog.MeetsRequirements(discordAndVideo, telegram, true));
        Assert.True(AutoPickTargetCatalog.MeetsRequirements(Reached(("Telegram", 80)), telegram, true));

        // The grid's ping column: the mean of the service's successful checks.
        Assert.Equal(string.Format(FeatureCopy.Home.PingMs, 200), AutoPickLatencyHelper.FormatServiceLatency(discordAndVideo.Details, AutoPickServiceKind.YouTube));
        // With no GitHub entry in the details, the column shows the dash.
        Assert.Equal("—", AutoPickLatencyHelper.FormatServiceLatency(discordAndVideo.Details, AutoPickServiceKind.GitHub));
    }

    [Fact]
    public void TargetsFollowTheScopeAndStrategiesTheUsersHistory()
    {
        var scoped = AutoPickTargetCatalog.ResolveTargets(new AutoPickOptions { Services = [AutoPickServiceKind.Telegram, AutoPickServiceKind.YouTube] });
        // Targets come in catalog order, YouTube ones before Telegram, not in the order the
        // services were listed.
        Assert.Equal(["YouTube", "YouTube video", "Telegram"], scoped.Select(t => t.Name));
        Assert.Equal(ZapretConnectivityCatalog.StandardTargets, AutoPickTargetCatalog.ResolveTargets(AutoPickOptions.Default));

        BypassStrategy[] strategies = [new("a", "A", ""), new("b", "B", ""), new("c", "C", ""), new("d", "D", "")];
        var order = AutoPickStrategyOrder.Order(strategies, favoriteId: "C", lastId: null, recentIds: ["gone", "d", "c"]);
        // Favourite "C" matches id "c" despite the case and leads. "gone" matches nothing and is
        // dropped. "d" follows from the recent list, "c" is not repeated, and a and b keep their
        // given order.
        Assert.Equal(["c", "d", "a", "b"], order.Select(s => s.Id));
    }
}
