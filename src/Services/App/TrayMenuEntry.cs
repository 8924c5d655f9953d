/*
 * Describes one tray context-menu item: its text, click action, enabled and danger flags and
 * optional child entries. Separator returns an entry flagged as a separator, with empty text and
 * no action.
 */
namespace Detour.Services.App;

public sealed class TrayMenuEntry
{
    public string Text { get; init; } = string.Empty;

    public Action? Click { get; init; }

    public bool IsSeparator { get; init; }

    public bool IsEnabled { get; init; } = true;

    public bool IsDanger { get; init; }

    public IReadOnlyList<TrayMenuEntry>? Children { get; init; }

    public TrayMenuEntry()
    {
    }

    public TrayMenuEntry(string text, Action? click, bool isEnabled = true, bool isDanger = false)
    {
        Text = text;
        Click = click;
        IsEnabled = isEnabled;
        IsDanger = isDanger;
    }

    public static TrayMenuEntry Separator() => new()
    {
        IsSeparator = true
    };
}
