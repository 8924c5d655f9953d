/*
 * Checks that the changelog shows until it is marked seen, stays hidden for a new service on the
 * same settings, and shows again once the saved version changes.
 */
using Detour.Services.App;
using Detour.Tests.TestSupport;

namespace Detour.Tests.App;

public sealed class ChangelogTests
{
    [Fact]
    public void ChangelogShowsOncePerVersion()
    {
        using var data = new TestDataFolder();
        var settings = new AppSettingsService();
        var changelog = new ChangelogService(settings, new LocalizationService(settings));

        Assert.True(changelog.ShouldShowChangelog());
        changelog.MarkSeen();
        Assert.False(new ChangelogService(settings, new LocalizationService(settings)).ShouldShowChangelog());

        // A different last-seen version makes the same instance show the changelog again, so the
        // check reads settings on each call.
        settings.Update(s => s.LastSeenVersion = "v1.4.0");
        Assert.True(changelog.ShouldShowChangelog());
    }
}
