/*
 * Backs the Telegram proxy screen: it loads proxy settings into bindable properties, starts and
 * stops the proxy through the runner service, and writes edited options back to the settings
 * service. RefreshState is the one place that rebuilds the displayed state. It runs on view
 * activation, after every command, and on the UI dispatcher whenever the host service reports a
 * running-state change. Any non-empty ErrorMessage is also shown as an error tray notification.
 * Dispose must be called to drop the event subscription taken in the constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Services.Telegram;
using Detour.Services.App;

namespace Detour.ViewModels.Telegram;

public sealed partial class TelegramViewModel : ObservableObject, IDisposable
{
    private readonly ITelegramProxyPaths _paths;
    private readonly ITelegramProxyHostService _processService;
    private readonly ITelegramProxyRunnerService _runnerService;
    private readonly ITelegramProxyLinkService _linkService;
    private readonly IAppSettingsService _settingsService;
    private readonly ITrayIconService _trayIconService;
    /// <summary>
    /// Set once Dispose has run, so a second call does not try to unsubscribe again.
    /// </summary>
    private bool _isDisposed;

    [ObservableProperty]
    private bool _isRunning;

    [ObservableProperty]
    private bool _isReady;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _statusText = AppCopy.Telegram.StatusIdle;

    [ObservableProperty]
    private string _statusLabel = AppCopy.Telegram.NotRunning;

    [ObservableProperty]
    private string _serverText = "127.0.0.1";

    [ObservableProperty]
    private int _port = TelegramProxyLinkService.DefaultPort;

    [ObservableProperty]
    private string _secretText = string.Empty;

    [ObservableProperty]
    private string _proxyLink = string.Empty;

    [ObservableProperty]
    private bool _autoStart;

    [ObservableProperty]
    private bool _cfFallback = true;

    [ObservableProperty]
    private string _dcIpsText = string.Empty;

    [ObservableProperty]
    private string _fakeTlsDomain = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    public TelegramViewModel(
        ITelegramProxyPaths paths,
        ITelegramProxyHostService processService,
        ITelegramProxyRunnerService runnerService,
        ITelegramProxyLinkService linkService,
        IAppSettingsService settingsService,
        ITrayIconService trayIconService)
    {
        _paths = paths;
        _processService = processService;
        _runnerService = runnerService;
        _linkService = linkService;
        _settingsService = settingsService;
        _trayIconService = trayIconService;

        // Dispose removes this handler, so the host service does not keep the view model alive
        // after disposal.
        _processService.RunningStateChanged += OnRunningStateChanged;
    }

    /// <summary>
    /// Fixed UI captions read from AppCopy; they hold no state.
    /// </summary>
    public string ConnectionTitle => AppCopy.Telegram.ConnectionTitle;
    public string ConnectionHint => AppCopy.Telegram.ConnectionHint;
    public string ServerLabel => AppCopy.Telegram.ServerLabel;
    public string PortLabel => AppCopy.Telegram.PortLabel;
    public string SecretLabel => AppCopy.Telegram.SecretLabel;
    public string AutoStartLabel => AppCopy.Telegram.AutoStartLabel;
    public string CfFallbackLabel => AppCopy.Telegram.CfFallbackLabel;
    public string AdvancedTitle => AppCopy.Telegram.AdvancedTitle;
    public string DcIpsLabel => AppCopy.Telegram.DcIpsLabel;
    public string DcIpsHint => AppCopy.Telegram.DcIpsHint;
    public string FakeTlsLabel => AppCopy.Telegram.FakeTlsLabel;
    public string FakeTlsHint => AppCopy.Telegram.FakeTlsHint;
    public string AdvancedSaveLabel => AppCopy.Telegram.SaveAdvanced;

    private void Notify(string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    /// <summary>
    /// Called when the view is shown, so the screen reflects settings and process state changed
    /// elsewhere.
    /// </summary>
    public void OnViewActivated()
    {
        RefreshState();
    }

    [RelayCommand]
    private async Task StartAsync()
    {
        // Cleared first so that the same error text set again still counts as a change and raises
        // a new notification.
        ErrorMessage = null;

        // IsReady starts false and becomes true on the first RefreshState, so a start before any
        // refresh returns without doing anything.
        if (!IsReady)
        {
            return;
        }

        try
        {
            IsBusy = true;
            await _runnerService.StartAsync();
            RefreshState();
            Notify(AppCopy.Telegram.Started, AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            // Runs on success and failure alike, so the busy flag never stays set after an
            // exception.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task StopAsync()
    {
        ErrorMessage = null;

        try
        {
            IsBusy = true;
            await _runnerService.StopAsync();
            RefreshState();
            Notify(AppCopy.Telegram.Stopped, AppNotificationKind.Info);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void RefreshState()
    {
        IsReady = true;
        IsRunning = _processService.IsRunning;

        // EnsureTelegramSettings is applied to what was loaded. The result is saved only when the
        // stored secret is blank, so anything it fills in for a missing secret is written back
        // once. Otherwise the values are only displayed.
        var settings = TelegramProxyLinkService.EnsureTelegramSettings(_settingsService.Get());
        if (string.IsNullOrWhiteSpace(_settingsService.Get().TelegramProxySecret))
        {
            _settingsService.Save(settings);
        }

        ServerText = _linkService.GetDisplayHost();
        Port = settings.TelegramProxyPort;
        SecretText = settings.TelegramProxySecret ?? string.Empty;
        ProxyLink = _linkService.GetConnectLink();
        // These setters call OnAutoStartChanged and OnCfFallbackChanged only when the value
        // differs from the current one. That happens only when the stored value changed outside
        // this screen, and then the write-back stores the same value.
        AutoStart = settings.AutoStartTelegramProxy;
        CfFallback = settings.TelegramCfProxyFallback;
        // A missing list shows as an empty box; entries appear one per line.
        DcIpsText = string.Join(Environment.NewLine, settings.TelegramDcIps ?? []);
        FakeTlsDomain = settings.TelegramFakeTlsDomain ?? string.Empty;
        StatusLabel = IsRunning ? AppCopy.Telegram.Running : AppCopy.Telegram.NotRunning;
        StatusText = IsRunning ? AppCopy.Telegram.StatusActive : AppCopy.Telegram.StatusIdle;

        if (!IsReady)
        {
            ErrorMessage = null;
        }

        // Asks bound controls to query the commands again now that the running state may have
        // changed.
        StartCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void SaveAdvancedSettings()
    {
        ErrorMessage = null;

        var lines = DcIpsText
            .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToList();

        // An empty box stores the default DC list instead of an empty one.
        if (lines.Count == 0)
        {
            lines = [.. TelegramProxyConstants.DefaultDcIps];
        }

        _settingsService.Update(s =>
        {
            s.TelegramDcIps = lines;
            // A blank domain is stored as null rather than as whitespace.
            s.TelegramFakeTlsDomain = string.IsNullOrWhiteSpace(FakeTlsDomain) ? null : FakeTlsDomain.Trim();
        });

        // Reloads from settings so the text boxes show the stored form, such as trimmed lines or
        // the defaults.
        RefreshState();
        Notify(AppCopy.Telegram.AdvancedSaved, AppNotificationKind.Success);
    }

    [RelayCommand]
    private void CopyLink()
    {
        if (string.IsNullOrWhiteSpace(ProxyLink))
        {
            return;
        }

        System.Windows.Clipboard.SetText(ProxyLink);
        Notify(AppCopy.Telegram.LinkCopied, AppNotificationKind.Info);
    }

    [RelayCommand]
    private void OpenInTelegram()
    {
        if (string.IsNullOrWhiteSpace(ProxyLink))
        {
            return;
        }

        try
        {
            // UseShellExecute hands the link to the shell, which opens whatever handler is
            // registered for it. A failure becomes ErrorMessage and then a notification.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ProxyLink) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Toggling the checkbox persists at once; there is no separate save for this option.
    /// </summary>
    partial void OnAutoStartChanged(bool value)
    {
        _settingsService.Update(s => s.AutoStartTelegramProxy = value);
    }

    partial void OnCfFallbackChanged(bool value)
    {
        _settingsService.Update(s => s.TelegramCfProxyFallback = value);
    }

    partial void OnErrorMessageChanged(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        Notify(value, AppNotificationKind.Error);
    }

    private void OnRunningStateChanged(object? sender, EventArgs e)
    {
        // Runs RefreshState on the UI dispatcher, because it sets bound properties. Without a
        // current Application, nothing runs.
        Application.Current?.Dispatcher.BeginInvoke(RefreshState);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _processService.RunningStateChanged -= OnRunningStateChanged;
        _isDisposed = true;
    }
}
