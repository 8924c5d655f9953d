/*
 * Turns Windows autostart on or off through a value under the current user's Run key. That value
 * holds the quoted executable path plus optional arguments. Values under legacy names count as
 * enabled when read and are removed on every write.
 */
using Microsoft.Win32;
using Detour.Core.Constants;

namespace Detour.Services.App;

/// <summary>
/// Автозагрузка Windows через HKCU\...\Run.
/// </summary>
public sealed class WindowsAutostartService : IWindowsAutostartService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private static readonly string[] LegacyValueNames = AppConstants.LegacyAppDataNames;
    private static string ValueName => "Detour";

    public bool IsEnabled()
    {
        using var runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath);
        if (HasAutostartValue(runKey, ValueName))
        {
            return true;
        }

        foreach (var legacy in LegacyValueNames)
        {
            if (HasAutostartValue(runKey, legacy))
            {
                return true;
            }
        }

        return false;
    }

    public void SetEnabled(bool enabled, string[]? arguments = null)
    {
        // Throws when the Run key cannot be opened for writing, before any value is changed.
        using var runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true)
                           ?? throw new InvalidOperationException("Не удалось открыть ключ автозагрузки.");

        foreach (var legacy in LegacyValueNames)
        {
            runKey.DeleteValue(legacy, throwOnMissingValue: false);
        }

        if (!enabled)
        {
            runKey.DeleteValue(ValueName, throwOnMissingValue: false);
            return;
        }

        var exePath = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(exePath))
        {
            throw new InvalidOperationException("Не удалось определить путь к приложению.");
        }

        // Example: arguments ["x", "y"] give "\"<path>\" x y". Arguments are joined with spaces
        // and are not quoted individually.
        var argumentsText = arguments is { Length: > 0 }
            ? " " + string.Join(' ', arguments)
            : string.Empty;

        runKey.SetValue(ValueName, $"\"{exePath}\"{argumentsText}");
    }

    private static bool HasAutostartValue(RegistryKey? key, string name)
    {
        // A missing key, a missing value, a non-string value or a blank string all count as not
        // enabled.
        var value = key?.GetValue(name) as string;
        return value is not null && !string.IsNullOrWhiteSpace(value);
    }

}
