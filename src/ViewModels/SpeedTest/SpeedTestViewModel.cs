/*
 * Runs a speed test against a server chosen from a catalog and shows ping, download and upload as
 * formatted text. StartAsync owns a per-run cancellation source that CancelOperation and Dispose
 * can cancel. Progress reports go to the progress properties while the test runs. Success, failure
 * and cancellation each raise a tray notification. Failure and cancellation reset the values to
 * dashes. The server list is rebuilt on language change, keeping the selection by id. Each
 * selection change is saved to settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.ViewModels.SpeedTest;

public sealed partial class SpeedTestViewModel : ObservableObject, IDisposable
{
    private readonly ISpeedTestService _speedTestService;
    private readonly IAppSettingsService _settingsService;
    private readonly ILocalizationService _localizationService;
    private readonly ITrayIconService _trayIconService;

    /// <summary>
    /// Non-null only while a test is running. StartAsync's finally block disposes and clears it, so
    /// other members reach it through null-conditional calls.
    /// </summary>
    private CancellationTokenSource? _operationCts;
    private bool _isDisposed;

    public SpeedTestViewModel(
        ISpeedTestService speedTestService,
        IAppSettingsService settingsService,
        ILocalizationService localizationService,
        ITrayIconService trayIconService)
    {
        _speedTestService = speedTestService;
        _settingsService = settingsService;
        _localizationService = localizationService;
        _trayIconService = trayIconService;

        _localizationService.LanguageChanged += OnLanguageChanged;
        RebuildServerOptions();
    }

    public ObservableCollection<SpeedTestServerOption> ServerOptions { get; } = new();

    [ObservableProperty]
    private bool _isRunning;

    [ObservableProperty]
    private bool _canCancelOperation;

    [ObservableProperty]
    private bool _hasResult;

    [ObservableProperty]
    private string? _progressMessage;

    [ObservableProperty]
    private double _progressFraction;

    [ObservableProperty]
    private SpeedTestServerOption? _selectedServer;

    /// <summary>
    /// A dash means no value. StartAsync switches to an ellipsis while a test runs.
    /// </summary>
    [ObservableProperty]
    private string _pingValue = "—";

    [ObservableProperty]
    private string _downloadValue = "—";

    [ObservableProperty]
    private string _uploadValue = "—";

    public string Title => AppCopy.SpeedTest.Title;
    public string Hint => AppCopy.SpeedTest.Hint;
    public string StartLabel => AppCopy.SpeedTest.Start;
    public string CancelLabel => AppCopy.DiagnosticsUi.Cancel;
    public string PingTitle => AppCopy.SpeedTest.PingTitle;
    public string DownloadTitle => AppCopy.SpeedTest.DownloadTitle;
    public string UploadTitle => AppCopy.SpeedTest.UploadTitle;
    public string ServerLabel => AppCopy.SpeedTest.ServerLabel;

    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartAsync()
    {
        if (SelectedServer is null)
        {
            return;
        }

        // Created per run so a cancellation never carries over to the next test.
        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;

        IsRunning = true;
        HasResult = false;
        PingValue = "…";
        DownloadValue = "…";
        UploadValue = "…";

        try
        {
            // Progress<T> posts callbacks to the context captured when it is constructed, here the
            // caller of the command, so these property writes happen on that context.
            var progress = new Progress<SpeedTestProgress>(item =>
            {
                ProgressMessage = item.Message;
                ProgressFraction = item.Fraction;
            });

            var result = await _speedTestService.RunAsync(
                SelectedServer.Id,
                progress,
                _operationCts.Token).ConfigureAwait(true);

            ApplyResult(result);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as information rather than an error.
            Notify(AppCopy.SpeedTest.Cancelled, AppNotificationKind.Info);
            ResetValues();
        }
        catch (Exception exception)
        {
            Notify(exception.Message, AppNotificationKind.Error);
            ResetValues();
        }
        finally
        {
            // Runs on success, failure and cancellation alike, returning the view to its idle
            // state and re-enabling Start.
            _operationCts?.Dispose();
            _operationCts = null;
            IsRunning = false;
            CanCancelOperation = false;
            ProgressMessage = null;
            ProgressFraction = 0;
            StartCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void CancelOperation()
    {
        _operationCts?.Cancel();
    }

    private bool CanStart()
    {
        return !IsRunning && SelectedServer is not null;
    }

    private void ApplyResult(SpeedTestResult result)
    {
        // A result can come back without an exception but still be unsuccessful. It then falls
        // back to generic failed text when no message is given.
        if (!result.Success)
        {
            Notify(result.ErrorMessage ?? AppCopy.SpeedTest.Failed, AppNotificationKind.Error);
            ResetValues();
            return;
        }

        PingValue = FormatPing(result.PingMs);
        DownloadValue = FormatSpeed(result.DownloadMbps);
        UploadValue = FormatSpeed(result.UploadMbps);
        HasResult = true;

        Notify(AppCopy.SpeedTest.Complete, AppNotificationKind.Success);
    }

    private void Notify(string message, AppNotificationKind kind)
    {
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    private void ResetValues()
    {
        PingValue = "—";
        DownloadValue = "—";
        UploadValue = "—";
        HasResult = false;
    }

    /// <summary>
    /// A missing measurement shows as a dash rather than zero.
    /// </summary>
    private static string FormatPing(double? value)
    {
        return value.HasValue
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, AppCopy.SpeedTest.PingValueFormat, value.Value)
            : "—";
    }

    private static string FormatSpeed(double? value)
    {
        return value.HasValue
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, AppCopy.SpeedTest.SpeedValueFormat, value.Value)
            : "—";
    }

    private void RebuildServerOptions()
    {
        // Chooses the id to keep: the current selection, else the saved setting, else the
        // Cloudflare entry's id.
        var selectedId = SelectedServer?.Id ?? _settingsService.Get().SpeedTestServerId ?? SpeedTestServerCatalog.Cloudflare.Id;

        ServerOptions.Clear();
        foreach (var option in SpeedTestServerCatalog.CreateOptions())
        {
            ServerOptions.Add(option);
        }

        // If the chosen id is not in the rebuilt list, the first option is used. An empty catalog
        // leaves the selection null.
        SelectedServer = ServerOptions.FirstOrDefault(option => option.Id == selectedId)
            ?? ServerOptions.FirstOrDefault();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Captured before the rebuild so the same server can be re-selected among the newly
        // created option objects.
        var selectedId = SelectedServer?.Id;
        RebuildServerOptions();

        if (selectedId is not null)
        {
            SelectedServer = ServerOptions.FirstOrDefault(option => option.Id == selectedId) ?? SelectedServer;
        }

        // These labels read localized copy on each get, so only notifications are needed.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(StartLabel));
        OnPropertyChanged(nameof(CancelLabel));
        OnPropertyChanged(nameof(PingTitle));
        OnPropertyChanged(nameof(DownloadTitle));
        OnPropertyChanged(nameof(UploadTitle));
        OnPropertyChanged(nameof(ServerLabel));
    }

    partial void OnIsRunningChanged(bool value)
    {
        StartCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedServerChanged(SpeedTestServerOption? value)
    {
        if (value is null)
        {
            // A null selection is not saved, so a cleared selection keeps the previously saved
            // server id.
            return;
        }

        // Also runs for the constructor's initial selection, writing the resolved id back to
        // settings.
        _settingsService.Update(settings => settings.SpeedTestServerId = value.Id);
        StartCommand.NotifyCanExecuteChanged();
    }

    public void Dispose()
    {
        // Repeated calls do nothing after the first.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _localizationService.LanguageChanged -= OnLanguageChanged;
        // Cancels a test still in progress when the view model is disposed.
        _operationCts?.Cancel();
        _operationCts?.Dispose();
    }
}
