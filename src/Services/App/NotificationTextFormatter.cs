using Detour.Core.Constants;

namespace Detour.Services.App;

/// <summary>
/// One line for a toast or balloon. The app's own name as title adds nothing and is dropped; an empty
/// result means there is nothing to show.
/// </summary>
public static class NotificationTextFormatter
{
    public static string Format(string title, string message)
    {
        title = title?.Trim() ?? string.Empty;
        message = message?.Trim() ?? string.Empty;
        if (title.Length == 0 || string.Equals(title, AppIdentity.Name, StringComparison.OrdinalIgnoreCase))
        {
            return message;
        }

        return message.Length == 0 ? title : $"{title}: {message}";
    }
}
