/*
 * Drives a diagnostics panel: RunAsync streams each check result from the diagnostics service into
 * Results as it arrives, while a cancellation source that lives only for the run lets
 * CancelOperation stop it. IsRunning is shared by a run and a support-bundle export, so Run and
 * Export bundle are both disabled while either is going. Results can be copied to the clipboard or
 * saved as text through BuildReportText, and the network tuner commands forward to the tune
 * service and show its message. Outcomes go to tray notifications, and labels and knowledge tips
 * are refreshed on language changes until Dispose unhooks the handler.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Microsoft.Win32;

namespace Detour.ViewModels.Diagnostics;

public sealed partial class DiagnosticsViewModel : ObservableObject, IDisposable
{
    private readonly IZapretDiagnosticsService _diagnosticsService;
    private readonly ISupportBundleService _supportBundleService;
    private readonly ILocalizationService _localizationService;
    private readonly ITrayIconService _trayIconService;
    private readonly INetworkTuneService _networkTune;
    private readonly IErrorGuideService _errorGuide;

    /// <summary>
    /// Exists only during RunAsync and is null otherwise, so CancelOperation and Dispose do nothing
    /// when no run is going.
    /// </summary>
    private CancellationTokenSource? _operationCts;

    public ObservableCollection<DiagnosticCheckResult> Results { get; } = [];
    public ObservableCollection<ErrorGuideItem> KnowledgeTips { get; } = [];

    public DiagnosticsViewModel(
        IZapretDiagnosticsService diagnosticsService,
        ISupportBundleService supportBundleService,
        ILocalizationService localizationService,
        ITrayIconService trayIconService,
        INetworkTuneService networkTune,
        IErrorGuideService errorGuide)
    {
        _diagnosticsService = diagnosticsService;
        _supportBundleService = supportBundleService;
        _localizationService = localizationService;
        _trayIconService = trayIconService;
        _networkTune = networkTune;
        _errorGuide = errorGuide;
        // The localization service holds a reference to this view model through this handler until
        // Dispose removes it.
        _localizationService.LanguageChanged += OnLanguageChanged;
        ReloadTips();
    }

    /// <summary>
    /// Each label reads the copy tables on every get instead of caching, which is what lets
    /// OnLanguageChanged refresh them by raising PropertyChanged alone.
    /// </summary>
    public string Title => AppCopy.DiagnosticsUi.Title;
    public string Hint => AppCopy.DiagnosticsUi.Hint;
    public string RunLabel => AppCopy.DiagnosticsUi.Run;
    public string CancelLabel => AppCopy.DiagnosticsUi.Cancel;
    public string CopyLabel => AppCopy.DiagnosticsUi.Copy;
    public string ExportLabel => AppCopy.DiagnosticsUi.Export;
    public string SupportBundleLabel => AppCopy.DiagnosticsUi.SupportBundle;
    public string EmptyHint => AppCopy.DiagnosticsUi.EmptyHint;
    public string NetworkTunersTitle => FeatureCopy.Network.TunersTitle;
    public string NetworkTunersHint => FeatureCopy.Network.TunersHint;
    public string DisableIpv6Label => FeatureCopy.Network.DisableIpv6;
    public string EnableIpv6Label => FeatureCopy.Network.EnableIpv6;
    public string SetDnsLabel => FeatureCopy.Network.SetDns;
    public string RestoreDnsLabel => FeatureCopy.Network.RestoreDns;
    public string FlushDnsLabel => FeatureCopy.Network.FlushDns;
    public string KnowledgeTitle => FeatureCopy.Errors.GuideTitle;

    /// <summary>
    /// The generated setter re-queries Run and Export bundle, which both use CanRun as their guard.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RunCommand), nameof(ExportSupportBundleCommand))] private bool _isRunning;
    [ObservableProperty] private bool _hasResults;
    [ObservableProperty] private string? _runProgress;
    /// <summary>
    /// Kept apart from IsRunning because a bundle export sets IsRunning but never offers
    /// cancelling.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CancelOperationCommand))] private bool _canCancelOperation;
    [ObservableProperty] private string? _tuneStatus;

    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task RunAsync()
    {
        // Created before the try so the finally always has a source to dispose; CanRun is false
        // while a run is active, so a second run can't replace it.
        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;
        try
        {
            IsRunning = true;
            RunProgress = AppCopy.Diagnostics.RunProgress;
            // Clearing and resetting HasResults lets the empty hint show again until the first
            // check of this run arrives.
            Results.Clear();
            HasResults = false;

            // Progress<T> posts each report to the synchronization context captured here, which is
            // the UI thread when the command is invoked from the UI, so the bound collection is
            // changed on the thread that owns it.
            var progress = new Progress<DiagnosticCheckResult>(check =>
            {
                Results.Add(check);
                HasResults = true;
            });

            await _diagnosticsService.RunChecksAsync(_operationCts.Token, progress);
            Notify(string.Format(AppCopy.Diagnostics.Completed, Results.Count), AppNotificationKind.Success);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as info rather than as an error.
            Notify(AppCopy.Diagnostics.Cancelled, AppNotificationKind.Info);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            // Disposed and set to null here so later Cancel or Dispose calls find no source.
            _operationCts?.Dispose();
            _operationCts = null;
            CanCancelOperation = false;
            IsRunning = false;
            RunProgress = null;
            // The Run and Cancel buttons are re-queried once the run has ended.
            RunCommand.NotifyCanExecuteChanged();
            CancelOperationCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void CancelOperation()
    {
        // This only requests cancellation; the run ends when the service observes the token. The
        // button is disabled at once so it can't be pressed twice.
        _operationCts?.Cancel();
        CanCancelOperation = false;
    }

    private bool CanRun() => !IsRunning;
    private bool CanCancel() => CanCancelOperation;

    [RelayCommand]
    private void DisableIpv6() => ApplyTune(_networkTune.DisableIpv6OnActiveAdapters());

    [RelayCommand]
    private void EnableIpv6() => ApplyTune(_networkTune.EnableIpv6OnActiveAdapters());

    /// <summary>
    /// Passes a fixed primary and secondary DNS address to the tune service.
    /// </summary>
    [RelayCommand]
    private void SetPublicDns() => ApplyTune(_networkTune.SetPublicDns("1.1.1.1", "1.0.0.1"));

    [RelayCommand]
    private void RestoreDns() => ApplyTune(_networkTune.RestoreDhcpDns());

    [RelayCommand]
    private void FlushDns() => ApplyTune(_networkTune.FlushDns());

    /// <summary>
    /// TuneStatus keeps the last message visible in the panel, while the notification kind follows
    /// the result's Success flag.
    /// </summary>
    private void ApplyTune(NetworkTuneResult result)
    {
        TuneStatus = result.Message;
        Notify(result.Message, result.Success ? AppNotificationKind.Success : AppNotificationKind.Error);
    }

    [RelayCommand]
    private void CopyReport()
    {
        // Copy and export both refuse an empty result list with a warning instead of producing a
        // report with only a header.
        if (Results.Count == 0)
        {
            Notify(AppCopy.Diagnostics.RunFirst, AppNotificationKind.Warning);
            return;
        }

        System.Windows.Clipboard.SetText(BuildReportText());
        Notify(AppCopy.Diagnostics.ReportCopied, AppNotificationKind.Success);
    }

    [RelayCommand]
    private void ExportReport()
    {
        if (Results.Count == 0)
        {
            Notify(AppCopy.Diagnostics.RunFirst, AppNotificationKind.Warning);
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = AppCopy.Diagnostics.ExportDialogTitle,
            Filter = AppCopy.Common.SaveFileFilter,
            FileName = $"Detour-diagnostics-{DateTime.Now:yyyy-MM-dd-HHmm}.txt",
            DefaultExt = ".txt"
        };

        // ShowDialog returns false or null when the dialog is cancelled, and nothing is written
        // then.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Encoding.UTF8 writes a byte-order mark, and an existing file at this path is
        // overwritten. A file that can't be written (read-only, locked) is reported, not thrown.
        try
        {
            File.WriteAllText(dialog.FileName, BuildReportText(), Encoding.UTF8);
            Notify(string.Format(AppCopy.Diagnostics.ReportSaved, dialog.FileName), AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
    }

    /// <summary>
    /// Shares IsRunning with a diagnostics run, so neither starts while the other goes on.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task ExportSupportBundleAsync()
    {
        try
        {
            IsRunning = true;
            // No cancellation token is passed and CanCancelOperation stays false, so a bundle
            // export runs until it finishes or fails.
            var path = await _supportBundleService.CreateBundleAsync();
            Notify(string.Format(AppCopy.Diagnostics.BundleSaved, path), AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Shared by copy and export. After a header, a timestamp line and a rule of 48 dashes, each
    /// result becomes a block: a line of the severity in brackets and the title, the message, then
    /// a blank line.
    /// </summary>
    internal string BuildReportText()
    {
        var sb = new StringBuilder();
        sb.AppendLine(AppCopy.Diagnostics.ReportHeader);
        // Uses local time with seconds, unlike the minute-precision file name.
        sb.AppendLine(string.Format(AppCopy.Diagnostics.ReportDate, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
        sb.AppendLine(new string('-', 48));

        foreach (var check in Results)
        {
            sb.AppendLine($"[{check.Severity}] {check.Title}");
            sb.AppendLine(check.Message);
            sb.AppendLine();
        }

        return sb.ToString();
    }

    private void ReloadTips()
    {
        // Cleared first so that reloading on each language change doesn't stack duplicate tips.
        KnowledgeTips.Clear();
        foreach (var tip in _errorGuide.GetCommonTips())
        {
            KnowledgeTips.Add(tip);
        }
    }

    private void Notify(string message, AppNotificationKind kind) =>
        _trayIconService.ShowNotification("Detour", message, kind);

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(RunLabel));
        OnPropertyChanged(nameof(CancelLabel));
        OnPropertyChanged(nameof(CopyLabel));
        OnPropertyChanged(nameof(ExportLabel));
        OnPropertyChanged(nameof(SupportBundleLabel));
        OnPropertyChanged(nameof(EmptyHint));
        OnPropertyChanged(nameof(NetworkTunersTitle));
        OnPropertyChanged(nameof(NetworkTunersHint));
        OnPropertyChanged(nameof(DisableIpv6Label));
        OnPropertyChanged(nameof(EnableIpv6Label));
        OnPropertyChanged(nameof(SetDnsLabel));
        OnPropertyChanged(nameof(RestoreDnsLabel));
        OnPropertyChanged(nameof(FlushDnsLabel));
        OnPropertyChanged(nameof(KnowledgeTitle));
        // Tips are rebuilt because they live in a collection, which raising PropertyChanged for
        // the labels doesn't refresh.
        ReloadTips();
    }

    public void Dispose()
    {
        _localizationService.LanguageChanged -= OnLanguageChanged;
        // Requests cancellation of any run still going before its source is disposed.
        _operationCts?.Cancel();
        _operationCts?.Dispose();
    }
}
