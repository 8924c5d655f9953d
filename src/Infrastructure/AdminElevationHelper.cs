/*
 * Checks whether the process runs in the built-in Administrators role, and can restart the same
 * executable through the shell's runas verb, which asks Windows for elevation.
 */
using System.Diagnostics;
using System.Security.Principal;

namespace Detour.Infrastructure;

public static class AdminElevationHelper
{
    public static bool IsRunningAsAdministrator()
    {
        using WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static bool TryRelaunchElevated()
    {
        string? processPath = Environment.ProcessPath;
        if (string.IsNullOrWhiteSpace(processPath))
        {
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = processPath,
                UseShellExecute = true,
                Verb = "runas"
            });
            return true;
        }
        catch
        {
            // Any start failure, such as a declined elevation prompt, gives false; true only means
            // the new process was started, and this one keeps running.
            return false;
        }
    }
}
