/*
 * Shows the recent log lines of one of two background services, bypass or Telegram, in a bindable
 * collection, and lets the user clear, copy or export them. The constructor selects the bypass
 * source, which loads its recent logs, and subscribes to both services' LogReceived events. Each
 * handler drops lines unless its own source is selected, and appends them through the UI
 * dispatcher with a cap on displayed lines. Each reload, append or clear recomputes a line count
 * across both services and raises TotalLogLineCountChanged only when that count differs. Dispose
 * unsubscribes, after which events and activations do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.Logs;
using Detour.Services.App;
using Detour.Services.Telegram;
using Detour.Services.Zapret;
using Microsoft.Win32;

namespace Detour.ViewModels.Logs;

public sealed partial class LogViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Upper bound applied only by AppendLine, which drops the oldest lines first;
    /// ReloadCurrentSource shows however many lines the service returns.
    /// </summary>
    private const int MaxDisplayedLines = 1000;

    private readonly IWinwsProcessService _bypassProcess;
    private readonly ITelegramProxyHostService _telegramProcess;
    private readonly ITrayIconService _trayIconService;
    private bool _isDisposed;

    public ObservableCollection<string> LogLines { get; } = [];

    [ObservableProperty]
    private LogSourceOption? _selectedSourceOption;

    [ObservableProperty]
    private bool _hasLogLines;

    [ObservableProperty]
    private int _totalLogLineCount;

    public LogViewModel(
        IWinwsProcessService bypassProcess,
        ITelegramProxyHostService telegramProcess,
        ITrayIconService trayIconService)
    {
        _bypassProcess = bypassProcess;
        _telegramProcess = telegramProcess;
        _trayIconService = trayIconService;

        SourceOptions =
        [
            new LogSourceOption(AppLogSource.Bypass, AppCopy.Logs.BypassSource),
            new LogSourceOption(AppLogSource.Telegram, AppCopy.Logs.TelegramSource)
        ];

        // Setting this runs OnSelectedSourceOptionChanged, which reloads from the services, so the
        // service fields must already be assigned above.
        SelectedSourceOption = SourceOptions[0];

        // These subscriptions are removed in Dispose; until then each service holds a reference to
        // this view model through its handler.
        _bypassProcess.LogReceived += OnBypassLogReceived;
        _telegramProcess.LogReceived += OnTelegramLogReceived;
    }

    public void OnViewActivated()
    {
        if (_isDisposed)
        {
            return;
        }

        ReloadCurrentSource();
        RefreshTotalLogLineCount();
    }

    public ObservableCollection<LogSourceOption> SourceOptions { get; }

    public string SourceLabel => AppCopy.Logs.SourceLabel;

    public string LogEmptyHint => AppCopy.Logs.EmptyHint;

    /// <summary>
    /// Raised only when the combined bypass-plus-Telegram count changes, not on every appended
    /// line.
    /// </summary>
    public event EventHandler? TotalLogLineCountChanged;

    [RelayCommand]
    private void ClearLogs()
    {
        // Any selection other than Telegram, including null, clears the bypass service.
        if (SelectedSourceOption?.Source == AppLogSource.Telegram)
        {
            _telegramProcess.ClearLogs();
        }
        else
        {
            _bypassProcess.ClearLogs();
        }

        LogLines.Clear();
        HasLogLines = false;
        RefreshTotalLogLineCount();
    }

    [RelayCommand]
    private void CopyLogs()
    {
        var text = BuildLogText();
        // Empty or whitespace-only joined text gives a warning instead of an empty clipboard.
        if (string.IsNullOrWhiteSpace(text))
        {
            Notify(AppCopy.Logs.Empty, AppNotificationKind.Warning);
            return;
        }

        Clipboard.SetText(text);
        Notify(AppCopy.Logs.Copied, AppNotificationKind.Success);
    }

    [RelayCommand]
    private void ExportLogs()
    {
        var text = BuildLogText();
        if (string.IsNullOrWhiteSpace(text))
        {
            Notify(AppCopy.Logs.Empty, AppNotificationKind.Warning);
            return;
        }

        // The file name combines this source tag with the local time to the minute.
        var sourceTag = SelectedSourceOption?.Source == AppLogSource.Telegram ? "telegram" : "obhod";
        var dialog = new SaveFileDialog
        {
            Title = AppCopy.Logs.ExportDialogTitle,
            Filter = AppCopy.Common.SaveFileFilter,
            FileName = $"Detour-{sourceTag}-{DateTime.Now:yyyy-MM-dd-HHmm}.log",
            DefaultExt = ".log"
        };

        // ShowDialog returns a nullable bool, so both a cancel (false) and null abort the export.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Encoding.UTF8 makes WriteAllText emit a byte order mark. A file that can't be written
        // (read-only, locked) is reported, not thrown.
        try
        {
            File.WriteAllText(dialog.FileName, text, Encoding.UTF8);
            Notify(string.Format(AppCopy.Logs.Saved, dialog.FileName), AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
    }

    private void Notify(string message, AppNotificationKind kind)
    {
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    private void OnBypassLogReceived(object? sender, string line)
    {
        // Lines from the unselected source are not shown, but they still count toward
        // TotalLogLineCount the next time a refresh reads the services.
        if (_isDisposed || SelectedSourceOption?.Source != AppLogSource.Bypass)
        {
            return;
        }

        AppendLine(line);
    }

    private void OnTelegramLogReceived(object? sender, string line)
    {
        if (_isDisposed || SelectedSourceOption?.Source != AppLogSource.Telegram)
        {
            return;
        }

        AppendLine(line);
    }

    private void ReloadCurrentSource()
    {
        // Replaces the whole collection with the service snapshot, with no trimming to
        // MaxDisplayedLines.
        LogLines.Clear();

        var lines = SelectedSourceOption?.Source == AppLogSource.Telegram
            ? _telegramProcess.GetRecentLogs()
            : _bypassProcess.GetRecentLogs();

        foreach (var line in lines)
        {
            LogLines.Add(line);
        }

        HasLogLines = LogLines.Count > 0;
        RefreshTotalLogLineCount();
    }

    private void AppendLine(string? line)
    {
        // Blank lines are dropped before anything is dispatched.
        if (string.IsNullOrWhiteSpace(line))
        {
            return;
        }

        // The collection is changed asynchronously on the UI thread; when there is no current
        // Application, the line is discarded.
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            LogLines.Add(line);
            // With 1000 lines shown, adding one gives 1001, and one pass removes index 0, which
            // leaves the newest 1000.
            while (LogLines.Count > MaxDisplayedLines)
            {
                LogLines.RemoveAt(0);
            }

            HasLogLines = LogLines.Count > 0;
            RefreshTotalLogLineCount();
        });
    }

    private void RefreshTotalLogLineCount()
    {
        // Sums both services' snapshots whatever the selection, so the count includes logs this
        // view is not showing.
        var total = _bypassProcess.GetRecentLogs().Count + _telegramProcess.GetRecentLogs().Count;
        if (total == TotalLogLineCount)
        {
            return;
        }

        TotalLogLineCount = total;
        TotalLogLineCountChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Lines are joined with the platform newline, with none after the last line.
    /// </summary>
    private string BuildLogText() => string.Join(Environment.NewLine, LogLines);

    public void Dispose()
    {
        // Later calls return early, so unsubscribing happens once.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _bypassProcess.LogReceived -= OnBypassLogReceived;
        _telegramProcess.LogReceived -= OnTelegramLogReceived;
    }

    partial void OnSelectedSourceOptionChanged(LogSourceOption? value)
    {
        // A null selection leaves the current lines as they are.
        if (value is null)
        {
            return;
        }

        ReloadCurrentSource();
    }
}
