namespace Detour.Services.App;

public interface IChangelogService
{
    bool ShouldShowChangelog();

    ChangelogEntry? GetCurrentChangelog();

    IReadOnlyList<ChangelogReleaseDisplay> GetReleaseHistory();

    void MarkSeen();
}
