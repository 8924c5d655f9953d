using System.Windows.Input;

namespace Detour.Core.Input;

/// <summary>
/// Converts hotkey text such as "Ctrl+Alt+S" to WPF modifiers and a key and back. Modifiers are
/// written in the fixed order Ctrl, Alt, Shift, Win, followed by exactly one key.
/// </summary>
public static class HotkeyGesture
{
    /// <summary>
    /// Blank text, an unknown part, a second key or a missing key all give false.
    /// </summary>
    public static bool TryParse(string? gesture, out ModifierKeys modifiers, out Key key)
    {
        modifiers = ModifierKeys.None;
        key = Key.None;
        if (string.IsNullOrWhiteSpace(gesture))
        {
            return false;
        }

        foreach (var part in gesture.Split('+', StringSplitOptions.TrimEntries))
        {
            var modifier = part.ToUpperInvariant() switch
            {
                "CTRL" or "CONTROL" => ModifierKeys.Control,
                "ALT" => ModifierKeys.Alt,
                "SHIFT" => ModifierKeys.Shift,
                "WIN" or "WINDOWS" => ModifierKeys.Windows,
                _ => ModifierKeys.None
            };

            if (modifier != ModifierKeys.None)
            {
                modifiers |= modifier;
                continue;
            }

            // Numeric text would parse as a raw enum value, so only names are accepted.
            if (key != Key.None || part.Length == 0 || char.IsDigit(part[0]) ||
                !Enum.TryParse(part, ignoreCase: true, out Key parsed) || parsed == Key.None)
            {
                return false;
            }

            key = parsed;
        }

        return key != Key.None;
    }

    public static string Format(ModifierKeys modifiers, Key key)
    {
        var parts = new List<string>();
        if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
        if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
        if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
        if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
        parts.Add(key.ToString());
        return string.Join("+", parts);
    }

    /// <summary>
    /// A blank gesture shows notSetText; a readable one shows in the standard form; anything else
    /// shows as stored.
    /// </summary>
    public static string GetDisplayText(string? gesture, string notSetText)
    {
        if (string.IsNullOrWhiteSpace(gesture))
        {
            return notSetText;
        }

        return TryParse(gesture, out var modifiers, out var key) ? Format(modifiers, key) : gesture.Trim();
    }
}
