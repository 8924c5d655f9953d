/*
 * Pairs a log source with its display title, both fixed at construction.
 */
namespace Detour.Models.Logs;

public sealed class LogSourceOption
{
    public LogSourceOption(AppLogSource source, string title)
    {
        Source = source;
        Title = title;
    }

    public AppLogSource Source { get; }

    public string Title { get; }
}
