using System.Text.RegularExpressions;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Expands a strategy's argument template into the winws command line.
/// <para>
/// Placeholder syntax, the one contract for strategies.json and for strategies converted from the
/// upstream .bat files (the same variable names, matched case-insensitively):
/// <list type="bullet">
/// <item><c>%BIN%</c>: the bundle's bin folder, <c>%LISTS%</c>: its lists folder. Both expand to the
/// full path with a trailing separator; the template quotes the whole path, e.g.
/// <c>--hostlist="%LISTS%list-general.txt"</c> or <c>--dpi-desync-fake-quic="%BIN%quic.bin"</c>.</item>
/// <item><c>%GameFilterTCP%</c> / <c>%GameFilterUDP%</c>: the game port range when the game filter
/// covers that protocol, else a port nothing uses; <c>%GameFilter%</c>: the range when the filter
/// is on for either protocol. They stand in port lists such as <c>--wf-udp=443,%GameFilterUDP%</c>.</item>
/// </list>
/// Desync profiles are separated by <c>--new</c>. When the user's exclusion list has domains, every
/// profile gets <c>--hostlist-exclude</c> with it.
/// </para>
/// </summary>
public sealed partial class WinwsArgumentsBuilder(
    IZapretPaths paths,
    IZapretSettingsService zapretSettings,
    IZapretUserExcludeListService userExcludeList) : IWinwsArgumentsBuilder
{
    private const string GamePortRange = "1024-65535";
    private const string UnusedPort = "12";

    public string Build(BypassStrategy strategy)
    {
        var mode = zapretSettings.GetGameFilterMode();
        var tcp = mode is GameFilterMode.TcpAndUdp or GameFilterMode.TcpOnly ? GamePortRange : UnusedPort;
        var udp = mode is GameFilterMode.TcpAndUdp or GameFilterMode.UdpOnly ? GamePortRange : UnusedPort;
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["BIN"] = paths.BinDirectory + Path.DirectorySeparatorChar,
            ["LISTS"] = paths.ListsDirectory + Path.DirectorySeparatorChar,
            ["GameFilterTCP"] = tcp,
            ["GameFilterUDP"] = udp,
            ["GameFilter"] = mode == GameFilterMode.Disabled ? UnusedPort : GamePortRange
        };

        var arguments = PlaceholderRegex().Replace(
            strategy.ArgumentsTemplate.Trim(),
            match => values.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);

        if (!userExcludeList.HasActiveDomains())
            return arguments;

        var exclude = $"--hostlist-exclude=\"{paths.ListExcludeUserFile}\"";
        return NewProfileRegex().Replace(arguments, exclude + " --new") + " " + exclude;
    }

    [GeneratedRegex("%(\\w+)%")]
    private static partial Regex PlaceholderRegex();

    [GeneratedRegex("(?<!\\S)--new(?!\\S)")]
    private static partial Regex NewProfileRegex();
}
