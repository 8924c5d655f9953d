/*
 * Seven init-only strings that label engine log events, such as module version, loaded hostlists
 * and ipsets, and WinDivert readiness or error.
 */
namespace Detour.Core.Localization;

public sealed class WinwsLogStrings
{
    public string ModuleVersion { get; init; } = string.Empty;
    public string DesyncProfiles { get; init; } = string.Empty;
    public string HostlistLoaded { get; init; } = string.Empty;
    public string IpsetLoaded { get; init; } = string.Empty;
    public string WinDivertReady { get; init; } = string.Empty;
    public string WinDivertError { get; init; } = string.Empty;
    public string EngineMessage { get; init; } = string.Empty;
}
