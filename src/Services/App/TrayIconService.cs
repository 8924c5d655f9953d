/*
 * Runs the app's notification-area icon: it creates the icon, opens a custom context menu on right
 * click, restores the main window, and keeps the tooltip in step with bypass, proxy and
 * infrastructure status. Initialize must run once the main window exists, because the icon, the
 * window's Closing hook and the notification fallback are all set up there; until then tooltip
 * updates do nothing. Menu actions start or stop the bypass and the proxy through async helpers
 * that catch their own exceptions and report results through ShowNotification, which the
 * notifications setting can switch off. Status and language events are moved onto the UI
 * dispatcher before the tooltip is rebuilt.
 */
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Infrastructure.Wpf;
using Detour.Models.Zapret;
using Detour.Views.Tray;

namespace Detour.Services.App;

public sealed class TrayIconService : ITrayIconService, IDisposable
{
    private readonly IAppSettingsService _appSettingsService;
    private readonly Zapret.IZapretRunnerService _runnerService;
    private readonly Zapret.IZapretStrategyService _strategyService;
    private readonly Zapret.IZapretStatusService _statusService;
    private readonly Zapret.IWinwsProcessService _processService;
    private readonly IAppStatusNotifier _statusNotifier;
    /// <summary>
    /// Lazy, so the navigation coordinator is created the first time a menu item opens a section.
    /// </summary>
    private readonly Lazy<INavigationCoordinator> _navigationCoordinator;
    private readonly IQuickFixService _quickFixService;
    private readonly Telegram.ITelegramProxyRunnerService _telegramRunnerService;
    private readonly Telegram.ITelegramProxyHostService _telegramHostService;
    private readonly Zapret.IProviderProfileService _providerProfileService;
    private readonly Zapret.IInfrastructureStatusService _infrastructureStatusService;
    private readonly ILocalizationService _localizationService;
    private readonly IAppNotificationService _appNotificationService;
    /// <summary>
    /// Null until Initialize and again after Dispose; tooltip updates use null-conditional calls,
    /// so they do nothing at those times.
    /// </summary>
    private NotifyIcon? _notifyIcon;
    private Window? _mainWindow;
    /// <summary>
    /// Set by RequestExit so that a close during shutdown is not turned into hide-to-tray.
    /// </summary>
    private bool _isExiting;

    public TrayIconService(
        IAppSettingsService appSettingsService,
        Zapret.IZapretRunnerService runnerService,
        Zapret.IZapretStrategyService strategyService,
        Zapret.IZapretStatusService statusService,
        Zapret.IWinwsProcessService processService,
        IAppStatusNotifier statusNotifier,
        Lazy<INavigationCoordinator> navigationCoordinator,
        IQuickFixService quickFixService,
        Telegram.ITelegramProxyRunnerService telegramRunnerService,
        Telegram.ITelegramProxyHostService telegramHostService,
        Zapret.IProviderProfileService providerProfileService,
        Zapret.IInfrastructureStatusService infrastructureStatusService,
        ILocalizationService localizationService,
        IAppNotificationService appNotificationService)
    {
        _appSettingsService = appSettingsService;
        _runnerService = runnerService;
        _strategyService = strategyService;
        _statusService = statusService;
        _processService = processService;
        _statusNotifier = statusNotifier;
        _navigationCoordinator = navigationCoordinator;
        _quickFixService = quickFixService;
        _telegramRunnerService = telegramRunnerService;
        _telegramHostService = telegramHostService;
        _providerProfileService = providerProfileService;
        _infrastructureStatusService = infrastructureStatusService;
        _localizationService = localizationService;
        _appNotificationService = appNotificationService;
        // Subscribed before Initialize, so status events can arrive before the icon exists;
        // UpdateTooltip then does nothing because the icon is still null.
        _statusNotifier.StatusChanged += OnStatusChanged;
        _localizationService.LanguageChanged += OnLanguageChanged;
    }

    public void Initialize(Window mainWindow)
    {
        _mainWindow = mainWindow;
        _mainWindow.Closing += OnMainWindowClosing;

        // The icon starts with a plain title; UpdateTooltipFromStatus at the end of Initialize
        // replaces that text.
        _notifyIcon = new NotifyIcon
        {
            Icon = CreateTrayIcon(),
            Text = "Detour",
            Visible = true
        };

        _appNotificationService.Attach(mainWindow);
        // ShowNotification also falls back to a balloon on this same icon when TryShow returns
        // false.
        _appNotificationService.SetFallbackNotifyIcon(_notifyIcon);

        _notifyIcon.DoubleClick += (_, _) => ShowMainWindow();
        // Only the right button opens the menu; a double click restores the window.
        _notifyIcon.MouseUp += (_, e) =>
        {
            if (e.Button == MouseButtons.Right)
            {
                ShowTrayMenu();
            }
        };

        UpdateTooltipFromStatus();
        // The ghost-window hiding runs now and is queued twice more. WPF runs the Background call
        // before the ApplicationIdle one even though it is queued second, so the hiding runs again
        // after pending dispatcher work. With no Application, only the immediate call runs.
        TaskbarGhostWindowHider.HideProcessGhosts();
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        dispatcher?.BeginInvoke(DispatcherPriority.ApplicationIdle,
            (Action)TaskbarGhostWindowHider.HideProcessGhosts);
        dispatcher?.BeginInvoke(DispatcherPriority.Background,
            (Action)TaskbarGhostWindowHider.HideProcessGhosts);
    }
    public void ShowNotification(string title, string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        // The setting is read on every call, so toggling it takes effect without re-initialising;
        // when it is off, neither the notification nor the balloon appears.
        if (!_appSettingsService.Get().EnableNotifications)
        {
            return;
        }

        // The attached notification service is tried first, and the balloon on the tray icon is
        // used only when TryShow reports that it could not show.
        if (_appNotificationService.TryShow(title, message, kind))
        {
            return;
        }

        AppNotificationFallback.ShowBalloon(_notifyIcon, title, message, kind);
    }

    public void UpdateTooltip(bool isBypassActive)
    {
        // The proxy suffix is added only while the proxy host runs; otherwise an empty string
        // fills that format argument.
        var telegram = _telegramHostService.IsRunning
            ? AppCopy.Tray.TelegramSuffix
            : string.Empty;
        var bypass = isBypassActive ? AppCopy.Tray.TooltipActive : AppCopy.Tray.TooltipIdle;
        // The chosen format receives the app name as argument 0 and the proxy suffix as argument
        // 1. Its result is then combined with the infrastructure suffix, and SetTooltip cuts the
        // whole text to 63 characters.
        var bypassPart = string.Format(bypass, "Detour", telegram);
        var infra = Zapret.InfrastructureStatusFormatter.FormatTooltipSuffix(
            _infrastructureStatusService.GetStatus());
        _notifyIcon?.SetTooltip(string.Format(AppCopy.Tray.TooltipInfrastructure, bypassPart, infra));
    }

    /// <summary>
    /// Detaches both event handlers and the window hook, then hides the icon before disposing it so
    /// it leaves the notification area. Clearing the field turns later tooltip updates into no-ops.
    /// </summary>
    public void Dispose()
    {
        _statusNotifier.StatusChanged -= OnStatusChanged;
        _localizationService.LanguageChanged -= OnLanguageChanged;
        if (_mainWindow is not null)
        {
            _mainWindow.Closing -= OnMainWindowClosing;
        }

        if (_notifyIcon is not null)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _notifyIcon = null;
        }
    }

    /// <summary>
    /// Closing is unhooked before Close, so the hide-to-tray handler cannot cancel this close;
    /// _isExiting covers any other close made during shutdown.
    /// </summary>
    public void RequestExit()
    {
        _isExiting = true;
        if (_mainWindow is not null)
        {
            _mainWindow.Closing -= OnMainWindowClosing;
            _mainWindow.Close();
        }
        if (System.Windows.Application.Current is not null)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
    /// <summary>
    /// The menu is rebuilt on every right click from current state. Start and Stop items are
    /// enabled by whether the bypass or proxy is running at that moment, and the strategy submenu
    /// is rebuilt from current settings.
    /// </summary>
    private void ShowTrayMenu()
    {
        var bypassActive = IsBypassActive();
        var telegramActive = _telegramHostService.IsRunning;
        TrayContextMenuWindow.ShowAtCursor(
            new List<TrayMenuEntry>
            {
                new(string.Format(AppCopy.Tray.OpenApp, "Detour"), ShowMainWindow),
                TrayMenuEntry.Separator(),
                new(AppCopy.Tray.StartBypass,
                    () =>
                    {
                        // The menu does not await this task; the helper catches its own exceptions
                        // and reports them as an error notification.
                        _ = StartBypassFromTrayAsync();
                    },
                    isEnabled: !bypassActive),
                new(AppCopy.Tray.StopBypass,
                    () =>
                    {
                        _ = StopBypassFromTrayAsync();
                    },
                    isEnabled: bypassActive),
                new(AppCopy.Tray.Strategy, null)
                {
                    Children = BuildStrategySubmenuEntries()
                },
                new(AppCopy.Tray.SmartSetup,
                    () =>
                    {
                        _ = RunQuickFixFromTrayAsync();
                    }),
                TrayMenuEntry.Separator(),
                new(AppCopy.Tray.StartTelegramProxy,
                    () =>
                    {
                        _ = StartTelegramFromTrayAsync();
                    },
                    isEnabled: !telegramActive),
                new(AppCopy.Tray.StopTelegramProxy,
                    () =>
                    {
                        _ = StopTelegramFromTrayAsync();
                    },
                    isEnabled: telegramActive),
                TrayMenuEntry.Separator(),
                new(AppCopy.Tray.Diagnostics, () => OpenSection("diagnostics")),
                new(AppCopy.Tray.BypassSection, () => OpenSection("fixes")),
                TrayMenuEntry.Separator(),
                new(AppCopy.Tray.Exit, RequestExit, isDanger: true)
            });

    }

    /// <summary>
    /// Orders the strategy shortcuts. The selected provider profile's ids come first, the favourite
    /// is moved to the front, and the last-used id is appended if it is absent. Example: profile
    /// ids [a, b, c], favourite "B" and last "d" give [B, a, c, d]. Ids that match no known
    /// strategy are dropped, and at most 8 remain.
    /// </summary>
    private List<TrayMenuEntry> BuildStrategySubmenuEntries()
    {
        var submenu = new List<TrayMenuEntry>();
        var strategies = _strategyService.GetStrategies();
        var settings = _appSettingsService.Get();
        var order = new List<string>();
        if (!string.IsNullOrWhiteSpace(settings.SelectedProviderId))
        {
            var profile = _providerProfileService.GetById(settings.SelectedProviderId);
            if (profile is not null)
            {
                order.AddRange(profile.StrategyIds);
            }
        }

        if (!string.IsNullOrWhiteSpace(settings.FavoriteStrategyId))
        {
            // Case-insensitive removal keeps the favourite from appearing twice once it is
            // inserted at index 0.
            order.RemoveAll(id => id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase));
            order.Insert(0, settings.FavoriteStrategyId);
        }

        if (!string.IsNullOrWhiteSpace(settings.LastStrategyId)
            && !order.Contains(settings.LastStrategyId, StringComparer.OrdinalIgnoreCase))
        {
            order.Add(settings.LastStrategyId);
        }

        var candidates = order
            .Select(id => strategies.FirstOrDefault(s => s.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
            .Where(s => s is not null)
            .Cast<BypassStrategy>()
            .Take(8)
            .ToList();

        // When no profile, favourite or last id matches a strategy, the first 6 strategies from
        // the service fill the submenu instead.
        if (candidates.Count == 0)
        {
            candidates = strategies.Take(6).ToList();
        }

        foreach (var strategy in candidates)
        {
            // A click starts the bypass with this exact strategy, which also records it as
            // favourite and last.
            submenu.Add(new TrayMenuEntry(strategy.DisplayName, () =>
            {
                _ = StartBypassWithStrategyAsync(strategy);
            }));
        }

        // The separator is added only after strategy items, so an empty strategy list leaves just
        // the section link.
        if (submenu.Count > 0)
        {
            submenu.Add(TrayMenuEntry.Separator());
        }

        submenu.Add(new TrayMenuEntry(AppCopy.Tray.OpenBypassSection, () => OpenSection("fixes")));
        return submenu;
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Invoke runs the update synchronously on the UI thread and blocks the thread that raised
        // the language change until the tooltip is rebuilt.
        System.Windows.Application.Current.Dispatcher.Invoke(UpdateTooltipFromStatus);
    }

    private void OpenSection(string sectionId)
    {
        ShowMainWindow();
        // The window is shown first so that navigation happens in a visible window.
        _navigationCoordinator.Value.NavigateTo(sectionId);
    }

    /// <summary>
    /// Closing hides the window to the tray only when MinimizeToTrayOnClose is set and no exit is
    /// in progress; setting e.Cancel keeps the window alive.
    /// </summary>
    private void OnMainWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_isExiting)
        {
            return;
        }

        var settings = _appSettingsService.Get();
        if (!settings.MinimizeToTrayOnClose)
        {
            return;
        }

        e.Cancel = true;
        _mainWindow?.Hide();
        ShowNotification("Detour", AppCopy.Tray.MinimizedToTray);
    }

    private void ShowMainWindow()
    {
        // Before Initialize there is no window, so menu items that show it do nothing.
        if (_mainWindow is null)
        {
            return;
        }

        WindowActivation.BringToFront(_mainWindow);
    }
    /// <summary>
    /// Warns instead of starting when ResolveStrategy finds nothing, which happens only when the
    /// strategy list is empty.
    /// </summary>
    private async Task StartBypassFromTrayAsync()
    {
        var strategy = ResolveStrategy();
        if (strategy is null)
        {
            ShowNotification("Detour", AppCopy.Tray.NoStrategyAvailable, AppNotificationKind.Warning);
            return;
        }

        await StartBypassWithStrategyAsync(strategy);
    }

    private async Task StartBypassWithStrategyAsync(BypassStrategy strategy)
    {
        try
        {
            // Settings are written before the start, so the strategy becomes favourite and last
            // even when StartBypassAsync then throws.
            _appSettingsService.Update(s =>
            {
                s.FavoriteStrategyId = strategy.Id;
                s.LastStrategyId = strategy.Id;
            });
            await _runnerService.StartBypassAsync(strategy);
            ShowNotification("Detour", string.Format(AppCopy.Tray.BypassStarted, strategy.DisplayName), AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            // Any failure, including one from the settings update, is shown as an error
            // notification carrying the exception message.
            ShowNotification("Detour", ex.Message, AppNotificationKind.Error);
        }
    }

    private async Task StopBypassFromTrayAsync()
    {
        try
        {
            await _runnerService.StopBypassAsync();
            ShowNotification("Detour", AppCopy.Tray.BypassStopped);
        }
        catch (Exception ex)
        {
            ShowNotification("Detour", ex.Message, AppNotificationKind.Error);
        }
    }

    private async Task RunQuickFixFromTrayAsync()
    {
        try
        {
            ShowNotification("Detour", AppCopy.Tray.SmartSetupStarted);
            var result = await _quickFixService.RunAsync();
            // The result summary is shown as success or as warning, according to result.Success.
            ShowNotification("Detour", result.Summary, result.Success ? AppNotificationKind.Success : AppNotificationKind.Warning);
        }
        catch (Exception ex)
        {
            ShowNotification("Detour", ex.Message, AppNotificationKind.Error);
        }
    }

    private async Task StartTelegramFromTrayAsync()
    {
        try
        {
            await _telegramRunnerService.StartAsync();
            ShowNotification("Detour", AppCopy.Tray.TelegramProxyStarted, AppNotificationKind.Success);
            // The tooltip is rebuilt right after the start so that its proxy suffix shows the new
            // state.
            UpdateTooltipFromStatus();
        }
        catch (Exception ex)
        {
            ShowNotification("Detour", ex.Message, AppNotificationKind.Error);
        }
    }

    private async Task StopTelegramFromTrayAsync()
    {
        try
        {
            await _telegramRunnerService.StopAsync();
            ShowNotification("Detour", AppCopy.Tray.TelegramProxyStopped);
            UpdateTooltipFromStatus();
        }
        catch (Exception ex)
        {
            ShowNotification("Detour", ex.Message, AppNotificationKind.Error);
        }
    }

    /// <summary>
    /// Prefers the provider profile's best match, then the favourite id, then the last id, then the
    /// first strategy. Blank favourite or last ids never match, and null comes back only for an
    /// empty strategy list.
    /// </summary>
    private BypassStrategy? ResolveStrategy()
    {
        var strategies = _strategyService.GetStrategies();
        var settings = _appSettingsService.Get();

        if (!string.IsNullOrWhiteSpace(settings.SelectedProviderId))
        {
            var profile = _providerProfileService.GetById(settings.SelectedProviderId);
            if (profile is not null)
            {
                var resolved = _providerProfileService.ResolveBestStrategy(profile, strategies);
                if (resolved is not null)
                {
                    return resolved;
                }
            }
        }

        return strategies.FirstOrDefault(s => !string.IsNullOrWhiteSpace(settings.FavoriteStrategyId)
                && s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase))
            ?? strategies.FirstOrDefault(s => !string.IsNullOrWhiteSpace(settings.LastStrategyId)
                && s.Id.Equals(settings.LastStrategyId, StringComparison.OrdinalIgnoreCase))
            ?? strategies.FirstOrDefault();
    }

    private void OnStatusChanged(object? sender, EventArgs e)
    {
        // BeginInvoke queues the update on the UI thread without blocking whoever raised the
        // status event.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(UpdateTooltipFromStatus);
    }

    private void UpdateTooltipFromStatus()
    {
        UpdateTooltip(IsBypassActive());
    }

    private bool IsBypassActive()
    {
        // Either the status service or a running managed process is enough to count as active,
        // which enables Stop and disables Start.
        return _statusService.GetStatus().IsBypassRunning || _processService.IsManagedProcessRunning;
    }

    /// <summary>
    /// Icon sources are tried in order: the icon associated with the running executable, returned
    /// as a clone; then Assets/AppIcon.ico next to the app, loaded at 32 by 32; then a drawn badge.
    /// </summary>
    private static System.Drawing.Icon CreateTrayIcon()
    {
        var processPath = Environment.ProcessPath;
        if (!string.IsNullOrWhiteSpace(processPath))
        {
            var icon = System.Drawing.Icon.ExtractAssociatedIcon(processPath);
            if (icon is not null)
            {
                return (System.Drawing.Icon)icon.Clone();
            }
        }

        var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
        if (File.Exists(iconPath))
        {
            return new System.Drawing.Icon(iconPath, 32, 32);
        }

        return CreateFallbackTrayIcon();
    }

    private static System.Drawing.Icon CreateFallbackTrayIcon()
    {
        // Draws a transparent 32 by 32 badge: a filled circle inset 2 pixels with a 28-pixel
        // diameter and one letter drawn inside it. The bitmap is then turned into an icon through
        // an HICON handle.
        using var bitmap = new System.Drawing.Bitmap(32, 32);
        using var graphics = System.Drawing.Graphics.FromImage(bitmap);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        graphics.Clear(System.Drawing.Color.Transparent);
        graphics.FillEllipse(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(46, 230, 166)), 2, 2, 28, 28);
        graphics.DrawString("C", CreateTrayBadgeFont(), System.Drawing.Brushes.Black, 7f, 5f);
        return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
    }

    private static System.Drawing.Font CreateTrayBadgeFont()
    {
        // Each family is tried in order at 13 pixels bold, and a font that does not keep its
        // requested name is disposed.
        foreach (var family in new[] { "Proxima Nova Rg", "Proxima Nova", "Segoe UI" })
        {
            try
            {
                // A family that isn't installed is replaced by a default one, not refused: the
                // font's name tells.
                var font = new System.Drawing.Font(family, 13f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
                if (font.Name.Equals(family, StringComparison.OrdinalIgnoreCase))
                {
                    return font;
                }

                font.Dispose();
            }
            catch
            {
                // Шрифт не установлен — следующий вариант.
            }
        }

        // When no listed family is available, the generic sans-serif family is used at the same
        // size and style.
        return new System.Drawing.Font(
            System.Drawing.FontFamily.GenericSansSerif,
            13f,
            System.Drawing.FontStyle.Bold,
            System.Drawing.GraphicsUnit.Pixel);
    }
}

internal static class NotifyIconExtensions
{
    public static void SetTooltip(this NotifyIcon icon, string text)
    {
        // Text longer than 63 characters is cut to its first 63; a 70-character status line loses
        // its last 7 characters.
        icon.Text = text.Length <= 63 ? text : text[..63];
    }
}
