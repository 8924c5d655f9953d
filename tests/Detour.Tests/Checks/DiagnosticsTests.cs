using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.ViewModels.Diagnostics;

namespace Detour.Tests.Checks;

public sealed class DiagnosticsTests
{
    [Fact]
    public async Task DiagnosticsReportTheirRowsInOrderAndAsAReport()
    {
        using var rig = new ChecksRig();
        var rows = new List<DiagnosticCheckResult>();
        // netsh's TCP table with timestamps off and another setting on.
        var netsh = Path.Combine(rig.Bypass.Data.ConfigHome, "netsh");
        // The script prints CRLF-ended lines; "disabled" for timestamps is what makes the TCP
        // timestamps row a warning below.
        File.WriteAllText(netsh, "#!/bin/sh\nprintf 'Receive-Side Scaling State : enabled\\r\\nRFC 1323 Timestamps : disabled\\r\\n'\n");
#pragma warning disable CA1416 // The tests run on Linux, where the stand-in must be executable.
        // Owner read and execute permissions are enough for the script to run.
        File.SetUnixFileMode(netsh, UnixFileMode.UserRead | UnixFileMode.UserExecute);
#pragma warning restore CA1416
        // Prepended so that this netsh is found before any other; ChecksRig restores PATH on
        // Dispose.
        Environment.SetEnvironmentVariable("PATH", $"{rig.Bypass.Data.ConfigHome}:{Environment.GetEnvironmentVariable("PATH")}");

        var results = await rig.Diagnostics.RunChecksAsync(progress: new SyncProgress<DiagnosticCheckResult>(rows.Add));

        string[] local =
        [
            "curl.exe", "Компоненты обхода", "Обход DPI", "WinDivert", "Base Filtering Engine", "Системный прокси",
            "TCP timestamps", "IPv6", "DNS-серверы", "VPN / туннели", "DNS over HTTPS", "Adguard", "Конфликтующие службы",
        ];
        // Progress rows and returned results match element by element, so each row was reported
        // once, in order.
        Assert.Equal(results, rows);
        Assert.Equal([.. local, .. rig.Connectivity.GetTargets().Select(t => "Доступ: " + t.Name)], rows.Select(r => r.Title));
        Assert.Equal(DiagnosticSeverity.Success, rows[0].Severity);
        Assert.Equal(DiagnosticSeverity.Error, rows[1].Severity);
        Assert.Equal(DiagnosticSeverity.Warning, rows.Single(r => r.Title == "TCP timestamps").Severity);
        // Every site probe went to the closed loopback proxy, so none is reachable.
        Assert.All(rows.Skip(local.Length), r => Assert.Equal(DiagnosticSeverity.Error, r.Severity));

        // The tray is not reached while only the report is built.
        var page = new DiagnosticsViewModel(rig.Diagnostics, null!, new LocalizationService(rig.Bypass.Settings), null!, new NetworkTuneService(), new ErrorGuideService());
        rows.ForEach(page.Results.Add);
        var report = page.BuildReportText();
        // Each report entry is "[Severity] Title", then a newline, then the message.
        Assert.Contains($"[Success] curl.exe{Environment.NewLine}{rows[0].Message}", report);
        Assert.True(report.IndexOf("[Error] Компоненты обхода") < report.IndexOf("[Error] Доступ: Discord"));
    }
}
