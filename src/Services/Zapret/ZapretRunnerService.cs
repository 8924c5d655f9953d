using System.Diagnostics;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Services.Zapret;

public sealed class ZapretRunnerService : IZapretRunnerService
{
    private const string ServiceName = "zapret";
    /// <summary>
    /// The registry value under the service key that ZapretStatusService reads the strategy from.
    /// </summary>
    private const string StrategyValueName = "zapret-discord-youtube";

    private readonly IZapretPreflightService _preflight;
    private readonly ITrialUsageService _trialUsage;
    private readonly IWinwsArgumentsBuilder _argumentsBuilder;
    private readonly IWinwsProcessService _processService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IZapretPaths _paths;

    public ZapretRunnerService(
        IZapretPreflightService preflight,
        ITrialUsageService trialUsage,
        IWinwsArgumentsBuilder argumentsBuilder,
        IWinwsProcessService processService,
        IAppSettingsService appSettingsService,
        IZapretPaths paths)
    {
        _preflight = preflight;
        _trialUsage = trialUsage;
        _argumentsBuilder = argumentsBuilder;
        _processService = processService;
        _appSettingsService = appSettingsService;
        _paths = paths;
        // A crash ends the metered trial session as a stop does; a restart begins a new one.
        _processService.ProcessExited += (_, e) =>
        {
            if (!e.WasIntentional)
                _trialUsage.OnBypassStopped();
        };
    }

    /// <summary>
    /// Preflight (throws PreflightException), the trial's daily quota, then any running winws is
    /// stopped and the strategy started. The started strategy is saved as LastStrategyId, which
    /// the Bypass page reads back as the running one.
    /// </summary>
    public async Task StartBypassAsync(BypassStrategy strategy, CancellationToken cancellationToken = default)
    {
        await Task.Run(_preflight.EnsureCanStart, cancellationToken);
        if (!_trialUsage.TryBeginBypass(out var quotaMessage))
            throw new InvalidOperationException(quotaMessage);

        try
        {
            await StopWinwsAsync();
            cancellationToken.ThrowIfCancellationRequested();
            _processService.Start(_argumentsBuilder.Build(strategy));
        }
        catch
        {
            // The trial session started above must not go on metering a bypass that never ran.
            _trialUsage.OnBypassStopped();
            throw;
        }

        _appSettingsService.Update(settings => settings.LastStrategyId = strategy.Id);
    }

    /// <summary>
    /// Ignores the token: a stop asked for by a cancelled operation must still happen.
    /// </summary>
    public async Task StopBypassAsync(CancellationToken cancellationToken = default)
    {
        await StopWinwsAsync();
        _trialUsage.OnBypassStopped();
    }

    /// <summary>
    /// Passes the same preflight as a start (licence included; a trial's daily quota can't be
    /// metered in a service, so a trial is refused), then replaces any stopped earlier "zapret"
    /// service with one that runs winws with the strategy's arguments at boot, records the
    /// strategy name for the status line and starts it. The bypass run by this program is stopped
    /// first, since both would hold the same traffic.
    /// </summary>
    public async Task InstallServiceAsync(BypassStrategy strategy)
    {
        await Task.Run(_preflight.EnsureCanStart);
        if (_trialUsage.IsTrialActive())
            throw new InvalidOperationException(FeatureCopy.Errors.LicenseTitle);

        await StopBypassAsync();
        await Task.Run(() =>
        {
            RemoveServiceCore();
            var arguments = _argumentsBuilder.Build(strategy).Replace("\"", "\\\"");
            var binPath = $"\\\"{_paths.WinWsExecutable}\\\" {arguments}";
            var output = ProcessHelper.RunHiddenWithOutput(
                "sc.exe",
                $"create {ServiceName} binPath= \"{binPath}\" DisplayName= \"{ServiceName}\" start= auto");
            if (!ProcessHelper.ServiceExists(ServiceName))
                throw new InvalidOperationException(output.Trim());

            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
                       $@"System\CurrentControlSet\Services\{ServiceName}"))
            {
                key.SetValue(StrategyValueName, strategy.DisplayName);
            }

            ProcessHelper.RunHiddenWithOutput("sc.exe", $"start {ServiceName}");
        });
    }

    public Task RemoveServiceAsync() => Task.Run(() =>
    {
        var output = RemoveServiceCore();
        if (ProcessHelper.ServiceExists(ServiceName))
            throw new InvalidOperationException(output.Trim());
    });

    private static string RemoveServiceCore()
    {
        ProcessHelper.RunHiddenWithOutput("sc.exe", $"stop {ServiceName}");
        return ProcessHelper.RunHiddenWithOutput("sc.exe", $"delete {ServiceName}");
    }

    /// <summary>
    /// The managed winws, then any other winws (one left by an earlier run of the program, which
    /// does not stop winws on exit).
    /// </summary>
    private async Task StopWinwsAsync()
    {
        await _processService.StopAsync();
        foreach (var stray in Process.GetProcessesByName("winws"))
        {
            using (stray)
            {
                try
                {
                    stray.Kill(entireProcessTree: true);
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await stray.WaitForExitAsync(timeout.Token);
                }
                catch (Exception ex) when (ex is InvalidOperationException or OperationCanceledException
                                               or System.ComponentModel.Win32Exception)
                {
                    // Gone already, or not ours to kill (e.g. the service's winws without admin
                    // rights); the status line keeps showing it.
                }
            }
        }
    }
}
