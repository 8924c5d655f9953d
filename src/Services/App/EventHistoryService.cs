using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>
/// The session's event timeline, kept in memory. Timers add to it from pool threads, so every access
/// takes the lock; the oldest entries go past MaxEntries.
/// </summary>
public sealed class EventHistoryService : IEventHistoryService
{
    private const int MaxEntries = 200;

    private readonly LinkedList<AppEventEntry> _entries = new();
    private readonly object _gate = new();

    public event EventHandler? Changed;

    public void Add(string category, string message)
    {
        lock (_gate)
        {
            _entries.AddFirst(new AppEventEntry(DateTime.UtcNow, category, message));
            if (_entries.Count > MaxEntries)
            {
                _entries.RemoveLast();
            }
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    public IReadOnlyList<AppEventEntry> GetRecent(int count)
    {
        lock (_gate)
        {
            return _entries.Take(count).ToList();
        }
    }
}
