/*
 * Runs a fixed series of local system checks and then the connectivity tests, turning each outcome
 * into a titled result with a severity of success, warning or error. RunChecksAsync calls each
 * check in turn, adds its result to the returned list and hands it to the optional progress sink
 * as soon as it exists, so a listener sees results in the same order as the final list. Most
 * checks read the machine directly through the registry, network adapters, processes and netsh
 * output. The installation, status, curl and connectivity checks go through the injected services
 * instead. Several checks catch their own exceptions and report a warning rather than stopping the
 * run.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Microsoft.Win32;

namespace Detour.Services.Zapret;

public sealed class ZapretDiagnosticsService : IZapretDiagnosticsService
{
    /// <summary>
    /// Google's public DNS over IPv6, unless DETOUR_IPV6_PROBE names another address (the tests
    /// point it at this machine).
    /// </summary>
    private static IPAddress Ipv6ProbeAddress =>
        IPAddress.Parse(Environment.GetEnvironmentVariable("DETOUR_IPV6_PROBE") ?? "2001:4860:4860::8888");

    /// <summary>
    /// Used only by the installation and driver checks, for the validity flag and the bin folder.
    /// </summary>
    private readonly IZapretPaths _paths;
    private readonly IZapretStatusService _statusService;
    private readonly IZapretConnectivityService _connectivityService;
    private readonly ICurlAvailabilityService _curlAvailability;

    public ZapretDiagnosticsService(
        IZapretPaths paths,
        IZapretStatusService statusService,
        IZapretConnectivityService connectivityService,
        ICurlAvailabilityService curlAvailability)
    {
        _paths = paths;
        _statusService = statusService;
        _connectivityService = connectivityService;
        _curlAvailability = curlAvailability;
    }

    /// <summary>
    /// The local checks run synchronously on the caller's thread before the first await.
    /// Cancellation is tested after each one except the last, and the token then goes to the
    /// connectivity tests. A cancel therefore surfaces as OperationCanceledException: the partial
    /// list is not returned, though progress has already received the results reported so far.
    /// </summary>
    public async Task<IReadOnlyList<DiagnosticCheckResult>> RunChecksAsync(
        CancellationToken cancellationToken = default,
        IProgress<DiagnosticCheckResult>? progress = null)
    {
        var results = new List<DiagnosticCheckResult>();
        // Keeps the returned list and the progress notifications in step, so every result goes to
        // both in call order.
        void Report(DiagnosticCheckResult result)
        {
            results.Add(result);
            progress?.Report(result);
        }

        Report(CheckCurl());
        cancellationToken.ThrowIfCancellationRequested();

        Report(CheckZapretInstallation());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckBypassStatus());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckWinDivertDriver());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckBaseFilteringEngine());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckSystemProxy());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckTcpTimestamps());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckIpv6());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckDnsServers());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckVpnAdapters());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckDohSettings());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckAdguard());
        cancellationToken.ThrowIfCancellationRequested();
        Report(CheckConflictingServices());

        // Connectivity results are appended after all local checks, one entry per test in the
        // summary.
        foreach (var test in await CheckConnectivityAsync(cancellationToken).ConfigureAwait(false))
            Report(test);

        return results;
    }

    private async Task<IReadOnlyList<DiagnosticCheckResult>> CheckConnectivityAsync(
        CancellationToken cancellationToken)
    {
        var summary = await _connectivityService.RunTestsAsync(cancellationToken).ConfigureAwait(false);
        // Each test becomes one entry titled with a prefix plus the test name. A success shows the
        // response time in milliseconds, for example a pass at 120 ms reads "OK (120 мс)". A
        // failure shows the test's own message with error severity.
        return summary.Results.Select(result => new DiagnosticCheckResult(
            "Доступ: " + result.Name,
            result.IsSuccess ? $"OK ({result.ResponseMs} мс)" : result.Message,
            result.IsSuccess ? DiagnosticSeverity.Success : DiagnosticSeverity.Error)).ToList();
    }

    private DiagnosticCheckResult CheckCurl()
    {
        // Refresh runs before IsAvailable and StatusMessage are read, so the flag and message
        // reflect this run; a missing curl is only a warning.
        _curlAvailability.Refresh();
        if (!_curlAvailability.IsAvailable)
        {
            return new DiagnosticCheckResult(
                "curl.exe",
                _curlAvailability.StatusMessage,
                DiagnosticSeverity.Warning);
        }

        return new DiagnosticCheckResult(
            "curl.exe",
            _curlAvailability.StatusMessage,
            DiagnosticSeverity.Success);
    }
    private DiagnosticCheckResult CheckZapretInstallation()
    {
        // Depends only on the paths' validity flag, which needs both the bin folder and the winws
        // executable to exist.
        if (_paths.IsValidInstallation)
        {
            return new DiagnosticCheckResult(
                "Компоненты обхода",
                "Встроенные файлы Detour готовы к работе.",
                DiagnosticSeverity.Success);
        }

        return new DiagnosticCheckResult(
            "Компоненты обхода",
            "Не удалось подготовить файлы обхода. Перезапустите приложение.",
            DiagnosticSeverity.Error);
    }

    private DiagnosticCheckResult CheckBypassStatus()
    {
        var status = _statusService.GetStatus();
        if (status.IsBypassRunning)
        {
            // The strategy sentence starts with a space and is empty when no strategy is
            // installed, so the format string gets either one extra sentence or nothing.
            var svc = status.InstalledStrategy != null
                ? $" Стратегия службы: {status.InstalledStrategy}."
                : string.Empty;
            return new DiagnosticCheckResult(
                "Обход DPI",
                string.Format(AppCopy.Diagnostics.BypassRunning, svc),
                DiagnosticSeverity.Success);
        }

        return new DiagnosticCheckResult(
            "Обход DPI",
            AppCopy.Diagnostics.BypassStopped,
            DiagnosticSeverity.Warning);
    }

    private DiagnosticCheckResult CheckWinDivertDriver()
    {
        // Any file with the .sys extension in bin counts. Exists is tested first because
        // EnumerateFiles throws DirectoryNotFoundException for a missing folder, and && skips the
        // enumeration in that case.
        var driverFound = Directory.Exists(_paths.BinDirectory) &&
                          Directory.EnumerateFiles(_paths.BinDirectory, "*.sys").Any();
        return driverFound
            ? new DiagnosticCheckResult("WinDivert", "Драйвер WinDivert найден.", DiagnosticSeverity.Success)
            : new DiagnosticCheckResult(
                "WinDivert",
                "Файл WinDivert64.sys не найден в bin.",
                DiagnosticSeverity.Error);
    }

    private static DiagnosticCheckResult CheckBaseFilteringEngine()
    {
        // A stopped BFE service is an error here, matching the preflight, where it blocks a start.
        return ProcessHelper.IsServiceRunning("BFE")
            ? new DiagnosticCheckResult("Base Filtering Engine", "Служба BFE работает.", DiagnosticSeverity.Success)
            : new DiagnosticCheckResult(
                "Base Filtering Engine",
                AppCopy.Diagnostics.BfeStopped,
                DiagnosticSeverity.Error);
    }

    private static DiagnosticCheckResult CheckSystemProxy()
    {
        try
        {
            // A missing key gives null, which makes both reads below null, so the proxy counts as
            // off.
            using var key = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
            // Only an int value of 1 counts as enabled; a value of any other type, or no value,
            // becomes null and compares false.
            var enabled = key?.GetValue("ProxyEnable") as int? == 1;
            var server = key?.GetValue("ProxyServer") as string;
            // Warns only when the flag is set and a server is named; a set flag with a blank
            // server falls through to the success result.
            if (enabled && !string.IsNullOrWhiteSpace(server))
            {
                return new DiagnosticCheckResult(
                    "Системный прокси",
                    $"Включён прокси: {server}. Отключите, если не используете.",
                    DiagnosticSeverity.Warning);
            }
        }
        catch
        {
            // Ignore registry read failures
        }

        // Also reached after any exception in the try, so a failed registry read reports the proxy
        // as not interfering.
        return new DiagnosticCheckResult(
            "Системный прокси",
            "Прокси не мешает работе.",
            DiagnosticSeverity.Success);
    }

    private static DiagnosticCheckResult CheckTcpTimestamps()
    {
        try
        {
            var output = ProcessHelper.RunHiddenWithOutput("netsh", "interface tcp show global");
            // Only the timestamps line counts ("RFC 1323 Timestamps : enabled"); other settings on
            // the table say "enabled" too.
            var timestamps = output.Split('\n').FirstOrDefault(line => line.Contains("1323", StringComparison.Ordinal));
            // If no line contains 1323, timestamps is null and null?.Contains(...) == true is
            // false, so a missing line is treated like disabled timestamps and gives the warning.
            return timestamps?.Contains("enabled", StringComparison.OrdinalIgnoreCase) == true
                ? new DiagnosticCheckResult(
                    "TCP timestamps",
                    "Включены.",
                    DiagnosticSeverity.Success)
                : new DiagnosticCheckResult(
                    "TCP timestamps",
                    AppCopy.Diagnostics.TcpTimestampsOff,
                    DiagnosticSeverity.Warning);
        }
        catch
        {
            // Reached if the command call or the parsing of its output throws.
            return new DiagnosticCheckResult(
                "TCP timestamps",
                "Не удалось проверить.",
                DiagnosticSeverity.Warning);
        }
    }

    private static DiagnosticCheckResult CheckIpv6()
    {
        try
        {
            // An address counts as routed if it is IPv6 on an up, non-loopback adapter and is
            // neither loopback nor link-local (fe80::/10). For example, an adapter whose only IPv6
            // address is fe80::1 gives false.
            var globallyRouted = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Any(a =>
                    a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 &&
                    !IPAddress.IsLoopback(a.Address) &&
                    !a.Address.IsIPv6LinkLocal);

            // Having no routed address is reported as success without sending any ping.
            if (!globallyRouted)
            {
                return new DiagnosticCheckResult(
                    "IPv6",
                    "Глобальный IPv6 не настроен — это нормально для многих провайдеров РФ.",
                    DiagnosticSeverity.Success);
            }

            using var ping = new Ping();
            // The probe address is parsed on every read, so an unparsable DETOUR_IPV6_PROBE value
            // makes Parse throw and the catch turns it into a warning. The timeout is 3000 ms, and
            // a timeout comes back as a non-success status rather than an exception.
            var reply = ping.Send(Ipv6ProbeAddress, 3000);
            // A working IPv6 path is still reported as a warning, with the round-trip time and a
            // hint about disabling IPv6.
            if (reply.Status == IPStatus.Success)
            {
                return new DiagnosticCheckResult(
                    "IPv6",
                    $"Работает ({reply.RoundtripTime} мс). При сбоях можно отключить IPv6 в адаптере.",
                    DiagnosticSeverity.Warning);
            }

            return new DiagnosticCheckResult(
                "IPv6",
                "Адрес есть, но пинг не проходит — возможны проблемы с маршрутизацией.",
                DiagnosticSeverity.Warning);
        }
        catch (Exception ex)
        {
            // Exceptions from adapter enumeration, address parsing or the ping all end here, with
            // the exception message appended.
            return new DiagnosticCheckResult(
                "IPv6",
                "Не удалось проверить: " + ex.Message,
                DiagnosticSeverity.Warning);
        }
    }
    private static DiagnosticCheckResult CheckDnsServers()
    {
        try
        {
            // Collects DNS server addresses from up, non-loopback adapters and drops duplicates
            // case-insensitively by text, so the same IPv6 address in different letter case counts
            // once. At most eight are kept, in enumeration order.
            var dns = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().DnsAddresses)
                .Select(a => a.ToString())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(8)
                .ToList();

            // Zero servers, for example when every adapter is down, is a warning rather than an
            // error.
            if (dns.Count == 0)
            {
                return new DiagnosticCheckResult(
                    "DNS-серверы",
                    "Не удалось определить DNS на активных адаптерах.",
                    DiagnosticSeverity.Warning);
            }

            var joined = string.Join(", ", dns);
            // Exact text comparison against five fixed resolver addresses. It only chooses the
            // hint sentence, and severity is success either way; for example, a router address
            // plus one listed address gets the public-DNS sentence.
            var publicDns = dns.Any(s =>
                s == "1.1.1.1" || s == "1.0.0.1" ||
                s == "8.8.8.8" || s == "8.8.4.4" ||
                s == "9.9.9.9");

            return new DiagnosticCheckResult(
                "DNS-серверы",
                publicDns
                    ? joined + ". Публичные DNS — обычно надёжнее провайдерских."
                    : joined + ". При сбоях попробуйте 1.1.1.1 или 8.8.8.8.",
                DiagnosticSeverity.Success);
        }
        catch (Exception ex)
        {
            // Any exception yields a warning whose text is just the exception message.
            return new DiagnosticCheckResult(
                "DNS-серверы",
                ex.Message,
                DiagnosticSeverity.Warning);
        }
    }

    private static DiagnosticCheckResult CheckVpnAdapters()
    {
        // Matching is by substring on name or description. Short hints such as "wg", "tap" or
        // "tun" therefore match any adapter whose text merely contains those letters. Loopback is
        // not excluded here, unlike in the IPv6 and DNS checks; Windows' own IPv6 transition
        // tunnels (Teredo, ISATAP, 6to4) are, being of the tunnel type.
        string[] vpnHints = ["wireguard", "wg", "tap", "tun", "openvpn", "nordlynx", "cisco", "pptp", "l2tp", "vpn", "tunnel"];

        var found = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up)
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            .Where(n => vpnHints.Any(h =>
                n.Name.Contains(h, StringComparison.OrdinalIgnoreCase) ||
                n.Description.Contains(h, StringComparison.OrdinalIgnoreCase)))
            .Select(n => n.Name)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Matching adapter names are deduplicated case-insensitively and all joined into one
        // warning; a single match is enough.
        if (found.Count > 0)
        {
            return new DiagnosticCheckResult(
                "VPN / туннели",
                "Обнаружены: " + string.Join(", ", found) +
                ". Может конфликтовать с обходом DPI.",
                DiagnosticSeverity.Warning);
        }

        return new DiagnosticCheckResult(
            "VPN / туннели",
            "Активные VPN-адаптеры не обнаружены.",
            DiagnosticSeverity.Success);
    }

    private static DiagnosticCheckResult CheckDohSettings()
    {
        try
        {
            // Reads from HKLM; a missing key or value leaves autoDoh null and falls through to the
            // default message.
            using var key = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Services\Dnscache\Parameters");
            var autoDoh = key?.GetValue("EnableAutoDoh") as int?;
            // Values 1 and 2 get their own messages; any other value, including 0, gives the
            // default-mode text.
            if (autoDoh == 1)
            {
                return new DiagnosticCheckResult(
                    "DNS over HTTPS",
                    "DoH отключён вручную. При проблемах с DNS можно включить в параметрах Windows.",
                    DiagnosticSeverity.Warning);
            }

            if (autoDoh == 2)
            {
                return new DiagnosticCheckResult(
                    "DNS over HTTPS",
                    "Включён автоматический DoH Windows.",
                    DiagnosticSeverity.Success);
            }

            return new DiagnosticCheckResult(
                "DNS over HTTPS",
                "Режим по умолчанию (авто).",
                DiagnosticSeverity.Success);
        }
        catch
        {
            // Reached if opening or reading the key throws.
            return new DiagnosticCheckResult(
                "DNS over HTTPS",
                "Не удалось прочитать настройки DoH.",
                DiagnosticSeverity.Warning);
        }
    }

    private static DiagnosticCheckResult CheckAdguard()
    {
        // Matches processes by exact name without the .exe extension; the returned Process objects
        // are only counted.
        var processes = Process.GetProcessesByName("AdguardSvc");
        return processes.Length > 0
            ? new DiagnosticCheckResult(
                "Adguard",
                "Обнаружен Adguard — может мешать Discord.",
                DiagnosticSeverity.Warning)
            : new DiagnosticCheckResult(
                "Adguard",
                "Не обнаружен.",
                DiagnosticSeverity.Success);
    }
    private static DiagnosticCheckResult CheckConflictingServices()
    {
        // Filters the constant list of service names down to those that exist, and any one present
        // makes this an error. Unlike the preflight, this check only reports them and does not
        // remove them.
        var conflicts = LegacyBypassConstants.ConflictingServiceNames
            .Where(ProcessHelper.ServiceExists)
            .ToList();

        return conflicts.Count > 0
            ? new DiagnosticCheckResult(
                "Конфликтующие службы",
                "Найдены: " + string.Join(", ", conflicts) + ". Удалите конфликтующие службы вручную.",
                DiagnosticSeverity.Error)
            : new DiagnosticCheckResult(
                "Конфликтующие службы",
                "Не обнаружены.",
                DiagnosticSeverity.Success);
    }
}
