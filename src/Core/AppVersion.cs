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

        if (System.Version.TryParse(normalized, out var parsed))
            return parsed.ToString(3);

        return normalized;
    }

    public static string InformationalVersion { get; } =
        Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? "1.0.0";

    /// <summary>
    /// Static initializers run in textual order, so InformationalVersion must stay above this line.
    /// If swapped, null would reach NormalizeVersion.
    /// </summary>
    public static string Version { get; } = NormalizeVersion(InformationalVersion);
}
