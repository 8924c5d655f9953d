/*
 * Reads the assembly's informational version once and derives a three-part Version and a
 * "v"-prefixed DisplayVersion from it, falling back to 1.0.0 when the attribute is absent.
 */
using System.Reflection;

namespace Detour.Core;

public static class AppVersion
{
    public static string DisplayVersion => $"v{Version}";

    private static string NormalizeVersion(string value)
    {
        var normalized = value.TrimStart('v', 'V');
        var plusIndex = normalized.IndexOf('+');
        if (plusIndex >= 0)
            normalized = normalized[..plusIndex];

        // A two-part version such as 1.2 has no build number, so it is written as 1.2.0.
        if (System.Version.TryParse(normalized, out var parsed))
            return parsed.Build < 0 ? $"{parsed.Major}.{parsed.Minor}.0" : parsed.ToString(3);

        return normalized;
    }

    public static string InformationalVersion { get; } =
        Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? "1.0.0";

    /// <summary>
    /// Static initializers run in text order, so InformationalVersion must stay above this line or
    /// NormalizeVersion would receive null.
    /// </summary>
    public static string Version { get; } = NormalizeVersion(InformationalVersion);
}
