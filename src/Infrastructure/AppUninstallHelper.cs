/*
 * Finds the app's uninstall command and starts it through the shell. The command comes first from
 * the machine-wide uninstall registry entry, and failing that from an uninstaller executable next
 * to the running app. LaunchUninstaller splits the stored command string into an executable path
 * and its arguments before starting it. Each lookup leaves the out value empty when it fails, so a
 * false result always comes with an empty string.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace Detour.Infrastructure;

public static class AppUninstallHelper
{
    public static bool TryGetUninstallCommand(out string uninstallCommand)
    {
        uninstallCommand = string.Empty;

        // The registry is read before the folder, so a command the installer recorded is used even
        // when an uninstaller also sits beside the app.
        if (TryGetFromRegistry(out uninstallCommand))
        {
            return true;
        }

        if (TryGetFromInstallDirectory(out uninstallCommand))
        {
            return true;
        }

        return false;
    }

    public static void LaunchUninstaller(string uninstallCommand)
    {
        (string fileName, string arguments) = SplitCommand(uninstallCommand);
        ProcessStartInfo startInfo = new(fileName, arguments)
        {
            UseShellExecute = true
        };
        Process.Start(startInfo);
    }

    private static bool TryGetFromRegistry(out string uninstallCommand)
    {
        uninstallCommand = string.Empty;
        const string uninstallKeyName = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{D4E5F6A7-B8C9-4012-D345-6789ABCDEF01}_is1";

        // The 64-bit view is read before the 32-bit one, and the first view with a non-blank
        // UninstallString decides.
        foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            using RegistryKey? key = baseKey.OpenSubKey(uninstallKeyName);
            if (key?.GetValue("UninstallString") is not string value || string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            uninstallCommand = value.Trim();
            return true;
        }

        return false;
    }

    private static bool TryGetFromInstallDirectory(out string uninstallCommand)
    {
        uninstallCommand = string.Empty;
        string installDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        foreach (string exeName in new[]
        {
            "unins000.exe",
            "unins001.exe"
        })
        {
            string candidate = Path.Combine(installDir, exeName);
            if (File.Exists(candidate))
            {
                // Wrapping the path in quotes lets SplitCommand keep a path that contains spaces
                // as one file name.
                uninstallCommand = $"\"{candidate}\"";
                return true;
            }
        }

        return false;
    }

    private static (string FileName, string Arguments) SplitCommand(string command)
    {
        command = command.Trim();
        if (command.Length == 0)
        {
            return (command, string.Empty);
        }

        if (command[0] == '"')
        {
            int closingQuote = command.IndexOf('"', 1);
            if (closingQuote < 0)
            {
                return (command.Trim('"'), string.Empty);
            }

            string fileName = command.Substring(1, closingQuote - 1);
            string arguments = closingQuote + 1 < command.Length
                ? command.Substring(closingQuote + 1).Trim()
                : string.Empty;
            return (fileName, arguments);
        }

        int spaceIndex = command.IndexOf(' ');
        if (spaceIndex < 0)
        {
            return (command, string.Empty);
        }

        return (command.Substring(0, spaceIndex), command.Substring(spaceIndex + 1).Trim());
    }
}
