using Detour.Models.App;

namespace Detour.Services.App;

public interface IEventHistoryService
{
    /// <summary>
    /// Raised on the thread that added the event.
    /// </summary>
    event EventHandler? Changed;

    void Add(string category, string message);

    /// <summary>
    /// Newest first.
    /// </summary>
    IReadOnlyList<AppEventEntry> GetRecent(int count);
}
