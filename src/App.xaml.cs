/*
 * Runs the application's startup and shutdown. OnStartup checks elevation and single-instance
 * ownership, builds the service container, and applies language and theme. It then gates on a
 * license when one is required, shows onboarding, shows the main window and starts background
 * monitors. Slow or network work is queued on the dispatcher or the thread pool so the main window
 * appears first. Unhandled exceptions, except a narrow set of shutdown-time ones, go to
 * ShowFatalError, and OnExit disposes resolved services in sequence before releasing the
 * single-instance lock.
 */
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Infrastructure;
using Detour.Infrastructure.DependencyInjection;
using Detour.Services.App;
using Detour.ViewModels;
using Detour.Views;
using Detour.Views.Activation;
using Detour.Views.Changelog;
using Detour.Views.Onboarding;
using Detour.Views.Update;
using Microsoft.Extensions.DependencyInjection;

namespace Detour;

/// <summary>
/// Взаимодействие с логикой для App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Stays null until ServiceConfigurator.Configure runs. An early exit for elevation, a second
    /// instance or a failure before configuration leaves it null, which is why OnExit and the
    /// scheduling helpers check it before resolving anything.
    /// </summary>
    private System.IServiceProvider? _services;
    /// <summary>
    /// Created with the application object and disposed in OnExit whether or not ownership was
    /// acquired.
    /// </summary>
    private readonly SingleInstanceManager _singleInstance = new();

    /// <summary>
    /// Инициализирует экземпляр <see cref="App"/>.
    /// </summary>
    public App()
    {
        // The dispatcher handler can mark UI-thread exceptions as handled. The domain handler
        // below can only report, because that event cannot keep the process alive.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
    }

    private static void OnDispatcherUnhandledException(
        object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Swallowed silently so noise raised while the dispatcher is stopping produces no crash
        // log or dialog.
        if (IsBenignShutdownException(e.Exception))
        {
            e.Handled = true;
            return;
        }

        // Handled is set after reporting so WPF's default crash path is skipped, and the app ends
        // with exit code -1 instead; Current is null-checked in case the application object is
        // already gone.
        ShowFatalError(e.Exception);
        e.Handled = true;
        Current?.Shutdown(-1);
    }

    /// <summary>
    /// Only an InvalidOperationException whose message contains one of the two fragments, compared
    /// case-insensitively, counts as benign; any other exception type is fatal even with the same
    /// wording.
    /// </summary>
    private static bool IsBenignShutdownException(Exception ex) =>
        ex is InvalidOperationException
        && (ex.Message.Contains("shutting down", StringComparison.OrdinalIgnoreCase)
            || ex.Message.Contains("заверш", StringComparison.OrdinalIgnoreCase));

    private static void OnDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object, so a non-Exception payload is not reported at all.
        if (e.ExceptionObject is Exception ex)
        {
            ShowFatalError(ex);
        }
    }

    private static void ShowFatalError(Exception ex)
    {
        try
        {
            // Crash logs go under the roaming application data folder; CreateDirectory does
            // nothing when the folder already exists.
            var logDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Detour",
                "logs");
            System.IO.Directory.CreateDirectory(logDir);
            // The file name has one-second resolution, so two crashes within the same second write
            // to the same file and the later one replaces the earlier. The log is written before
            // the dialog, so a failing dialog still leaves the log, but a failed write skips the
            // dialog.
            System.IO.File.WriteAllText(
                System.IO.Path.Combine(logDir, $"crash-{DateTime.Now:yyyy-MM-dd-HHmmss}.log"),
                ex.ToString());

            _ = System.Windows.MessageBox.Show(
                string.Format(LocalizationServiceHolder.Strings.Shell.FatalError, ex.Message),
                "Detour",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        catch
        {
            // Не маскируем первопричину через вторичную ошибку при сбое UI подсказки.
        }
    }

    /// <inheritdoc />
    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        // OnExplicitShutdown keeps the activation and onboarding dialogs from ending the app when
        // they close; it is switched to OnMainWindowClose once the main window is shown.
        base.OnStartup(e);
        ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

        try
        {
            // If an elevated relaunch starts, this process exits. Otherwise only a warning is
            // shown and startup continues without elevation. The text comes straight from the
            // catalog and the saved language because the localization service does not exist yet.
            if (!AdminElevationHelper.IsRunningAsAdministrator())
            {
                if (AdminElevationHelper.TryRelaunchElevated())
                {
                    Shutdown();
                    return;
                }

                _ = System.Windows.MessageBox.Show(
                    LocalizationCatalog.ForLanguage(SingleInstanceManager.ReadSavedLanguage()).Shell.AdminRequired,
                    "Detour",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }

            // Ownership is taken after the elevation step, so a process that hands off to an
            // elevated copy never holds the lock. A second instance tries to bring the first one
            // forward, shows a message only if that fails, and exits either way.
            if (!_singleInstance.TryAcquireOwnership())
            {
                if (!SingleInstanceManager.TryActivateRunningInstance())
                {
                    SingleInstanceManager.ShowAlreadyRunningMessage();
                }

                Shutdown();
                return;
            }

            // The listener starts before the container is built; ActivateMainWindow copes with
            // MainWindow still being null.
            _singleInstance.StartActivationListener(ActivateMainWindow);

            _services = ServiceConfigurator.Configure();

            var localization = _services.GetRequiredService<ILocalizationService>();
            // The holder is set before the saved language is applied, so the static strings used
            // by ShowFatalError resolve through the service from this point on.
            LocalizationServiceHolder.Initialize(localization);
            localization.ApplySavedLanguage();

            AppUpdateService.NormalizePendingUpdateState();
            _services.GetRequiredService<IThemeService>().ApplySavedTheme();

            var licenseService = _services.GetRequiredService<ILicenseService>();
            var trialActivatedOnFirstLaunch = false;
            // License gate: a bounded refresh, then an eligible trial, then the modal activation
            // window. A cancelled dialog or a license that is still inactive shuts the app down
            // before any main UI exists.
            if (LicenseConstants.IsRequired && !licenseService.IsActive())
            {
                TryRefreshLicenseBeforeActivation(licenseService);
                // Remembered so the trial notification is sent later, after the tray icon has been
                // initialized.
                trialActivatedOnFirstLaunch = licenseService.TryActivateTrialIfEligible();

                if (!licenseService.IsActive())
                {
                    var activationWindow = _services.GetRequiredService<ActivationWindow>();
                    if (!activationWindow.ShowDialog().GetValueOrDefault() || !licenseService.IsActive())
                    {
                        Shutdown();
                        return;
                    }
                }
            }

            var settings = _services.GetRequiredService<IAppSettingsService>();
            // Onboarding is modal and its result is ignored; the main window follows whether or
            // not it was completed.
            if (!settings.Get().HasCompletedOnboarding)
            {
                _ = _services.GetRequiredService<OnboardingWindow>().ShowDialog();
            }

            var mainWindow = _services.GetRequiredService<MainWindow>();
            // Set explicitly because OnMainWindowClose and ActivateMainWindow both depend on
            // Application.MainWindow.
            MainWindow = mainWindow;

            var viewModel = _services.GetRequiredService<MainViewModel>();
            viewModel.InitializeNavigation();

            mainWindow.Show();
            // From here, closing the main window ends the application.
            ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
            _services.GetRequiredService<ITrayIconService>().Initialize(mainWindow);
            _services.GetRequiredService<IGlobalHotkeyService>().Initialize(mainWindow);
            // Queued at Loaded priority so the tour starts only after the dispatcher has processed
            // the window's loading work.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new System.Action(() => viewModel.AppTour.TryStart()));

            if (trialActivatedOnFirstLaunch)
            {
                _services.GetRequiredService<IEventHistoryService>().Add(
                    AppCopy.Events.CategoryLicense,
                    AppCopy.License.TrialStartedNotification);
                _services.GetRequiredService<ITrayIconService>().ShowNotification(
                    "Detour",
                    AppCopy.License.TrialStartedNotification,
                    Services.App.AppNotificationKind.Info);
            }

            _services.GetRequiredService<IBypassHealthMonitorService>().Start();
            _services.GetRequiredService<IBypassScheduleService>().Start();
            ScheduleDeferredStartupWork(mainWindow);
            // Bootstrap runs after the main window is up. EnsureInitialized calls run on the
            // thread pool, then ConfigureAwait(true) returns to the UI thread. The remote sync is
            // fire-and-forget, while the two auto-starts run one after the other, and
            // RefreshAppStatus comes after them so the status shows their outcome.
            _ = Dispatcher.BeginInvoke(async () =>
            {
                try
                {
                    await Task.Run(() =>
                    {
                        _services.GetRequiredService<Detour.Services.Zapret.IZapretBootstrapService>()
                            .EnsureInitialized();
                        _services.GetRequiredService<Detour.Services.Telegram.ITelegramProxyBootstrapService>()
                            .EnsureInitialized();
                    }).ConfigureAwait(true);

                    _ = _services.GetRequiredService<Detour.Services.Zapret.IZapretRemoteSyncService>()
                        .SyncOnStartupAsync();

                    await _services.GetRequiredService<Detour.Services.Zapret.IBypassAutoStartService>()
                        .TryAutoStartAsync();

                    await _services.GetRequiredService<Detour.Services.Telegram.ITelegramAutoStartService>()
                        .TryAutoStartAsync();

                    viewModel.RefreshAppStatus();

                    var changelogService = _services.GetRequiredService<IChangelogService>();
                    if (changelogService.ShouldShowChangelog())
                    {
                        try
                        {
                            var changelogWindow = _services.GetRequiredService<ChangelogWindow>();
                            // A window cannot own itself; if the container returned the main
                            // window instance, it is centred on screen instead.
                            if (!ReferenceEquals(changelogWindow, mainWindow))
                            {
                                changelogWindow.Owner = mainWindow;
                            }
                            else
                            {
                                changelogWindow.WindowStartupLocation =
                                    System.Windows.WindowStartupLocation.CenterScreen;
                            }

                            changelogWindow.Initialize(_services);
                            _ = changelogWindow.ShowDialog();
                        }
                        catch (Exception changelogEx)
                        {
                            // A changelog failure is reported like any other, but the main window
                            // stays open.
                            ShowFatalError(changelogEx);
                        }
                    }
                }
                catch (Exception bootstrapEx)
                {
                    // Фоновое обслуживание не должно повлиять на основной startup.
                    // A failure is still logged and shown, as the changelog's is.
                    ShowFatalError(bootstrapEx);
                }
            });
        }
        catch (Exception ex)
        {
            // Only synchronous startup failures reach here; exceptions inside the queued lambdas
            // are caught in those lambdas or by the dispatcher handler. This path reports the
            // failure and exits with -1.
            ShowFatalError(ex);
            Shutdown(-1);
        }
    }

    /// <summary>
    /// Called through the single-instance listener when another launch asks to be brought forward.
    /// With no MainWindow yet, for example during the activation dialog, it picks the first visible
    /// window, then the first window of any kind, and does nothing when there are none.
    /// </summary>
    private void ActivateMainWindow()
    {
        var window = MainWindow;
        if (window is null)
        {
            foreach (System.Windows.Window candidate in Windows)
            {
                if (candidate.IsVisible)
                {
                    window = candidate;
                    break;
                }
            }

            if (window is null && Windows.Count > 0)
            {
                window = Windows[0];
            }
        }

        if (window is null)
        {
            return;
        }

        Infrastructure.Wpf.WindowActivation.BringToFront(window);
    }

    /// <summary>
    /// License status and periodic refresh are wired only when a license is required. The network
    /// tasks are started on the thread pool without awaiting, then the update check is queued.
    /// </summary>
    private void ScheduleDeferredStartupWork(System.Windows.Window mainWindow)
    {
        if (_services is null)
        {
            return;
        }

        if (LicenseConstants.IsRequired)
        {
            _services.GetRequiredService<ILicenseService>()
                .StatusChanged += OnLicenseStatusChanged;
            _services.GetRequiredService<ILicenseRefreshService>().Start();
        }

        // Сетевые задачи старта запускаем в фоне через `Task.Run`, чтобы тихо обрабатывать сетевые вызовы.
        _ = Task.Run(RunStartupNetworkTasksAsync);

        ScheduleStartupUpdateCheck(mainWindow);
    }

    /// <summary>
    /// Inactive statuses are ignored. BeginInvoke moves the notification onto the UI thread
    /// whichever thread raised the event, and the EnableNotifications setting is read at that
    /// moment.
    /// </summary>
    private void OnLicenseStatusChanged(object? sender, Services.App.LicenseStatus status)
    {
        if (!status.IsActive)
        {
            return;
        }

        _ = Dispatcher.BeginInvoke(() =>
        {
            if (_services is null)
            {
                return;
            }

            var settings = _services.GetRequiredService<IAppSettingsService>().Get();
            if (!settings.EnableNotifications)
            {
                return;
            }

            var trayIcon = _services.GetRequiredService<ITrayIconService>();
            trayIcon.ShowNotification(
                "Detour",
                status.DisplayText,
                Services.App.AppNotificationKind.Info);
        });
    }

    /// <summary>
    /// This blocks the UI thread for up to about nine seconds. The token cancels at 8 seconds and
    /// Wait gives up at 9, leaving the token a second to end the refresh first. A false return from
    /// Wait is discarded, and any exception, including a wrapped one from Wait, is swallowed so the
    /// existing license state is used.
    /// </summary>
    private static void TryRefreshLicenseBeforeActivation(ILicenseService licenseService)
    {
        if (!ServerConstants.IsConfigured)
        {
            return;
        }

        try
        {
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(8));
            _ = Task.Run(() => licenseService.RefreshStatusAsync(cts.Token), cts.Token)
                .Wait(TimeSpan.FromSeconds(9));
        }
        catch
        {
            // Переиспользует существующее состояние лицензии — системная ошибка сети не должна
            // блокировать запуск, пользователь может работать с результатом последней валидации.
        }
    }

    /// <summary>
    /// Уводит все обращения к слою лицензий/реестра/синхронизации в фон.
    /// </summary>
    private async Task RunStartupNetworkTasksAsync()
    {
        if (_services is null)
        {
            return;
        }

        // Each service call starts its task as it is added, so all selected tasks run concurrently
        // on the thread pool.
        var tasks = new List<Task>();

        if (LicenseConstants.IsRequired
            && !string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
        {
            tasks.Add(_services.GetRequiredService<ILicenseRevocationService>().RefreshOnStartupAsync());
        }

        if (ServerConstants.IsConfigured)
        {
            tasks.Add(_services.GetRequiredService<IInstallRegistrationService>().RegisterOnStartupAsync());

            if (LicenseConstants.IsRequired)
            {
                tasks.Add(_services.GetRequiredService<IRemoteLicenseService>().RefreshOnStartupAsync());
                tasks.Add(_services.GetRequiredService<ILicenseSyncService>().SyncOnStartupAsync());
            }
        }

        if (tasks.Count == 0)
        {
            return;
        }

        try
        {
            // WhenAll waits for every task even when one fails, so a single failure does not cut
            // the others short.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        catch
        {
            // Сбой любой из конкурентных задач не должен обрушить старт.
        }
    }

    /// <summary>
    /// Skipped when the startup check setting is off. The check is queued at Background priority,
    /// behind the higher-priority startup work, and ConfigureAwait(true) keeps the continuation on
    /// the UI thread so the window can be created. The window is non-modal and owned by the main
    /// window.
    /// </summary>
    private void ScheduleStartupUpdateCheck(System.Windows.Window owner)
    {
        if (_services is null)
        {
            return;
        }

        var settings = _services.GetRequiredService<IAppSettingsService>();
        if (!settings.Get().CheckUpdatesOnStartup)
        {
            return;
        }

        _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            async () =>
            {
                try
                {
                    var updateService = _services.GetRequiredService<IAppUpdateService>();
                    var result = await updateService
                        .CheckForUpdatesAsync()
                        .ConfigureAwait(true);
                    if (!result.UpdateAvailable)
                    {
                        return;
                    }

                    // Страховка на случай, если сервис не смог определить ссылку пакета —
                    // без неё окно окажется в нерабочем состоянии «Нет доступного пакета».
                    if (string.IsNullOrWhiteSpace(result.PackageUrl)
                        && string.IsNullOrWhiteSpace(result.DownloadUrl))
                    {
                        return;
                    }

                    var updateWindow = _services.GetRequiredService<UpdateWindow>();
                    updateWindow.Owner = owner;
                    updateWindow.Show();
                }
                catch
                {
                    // Игнорируем — проверка обновления необязательна для работы приложения.
                }
            });
    }

    /// <summary>
    /// Принудительно завершает процесс для установки обновления.
    /// </summary>
    public static void ShutdownForUpdate() =>
        Environment.Exit(0);

    /// <inheritdoc />
    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        // GetService is used so an unregistered service yields null instead of throwing. Monitors
        // stop first, then tray and hotkeys, then the rest in order. When startup ended before the
        // container existed, only the single-instance manager is disposed.
        if (_services is not null)
        {
            if (_services.GetService<IBypassHealthMonitorService>() is System.IDisposable healthMonitorDisposable)
            {
                healthMonitorDisposable.Dispose();
            }

            if (_services.GetService<IBypassScheduleService>() is System.IDisposable scheduleDisposable)
            {
                scheduleDisposable.Dispose();
            }

            // Tray и глобальные хоткеи снимаем в начале graceful shutdown, чтобы периферия WPF
            // не продолжала работать с уже освобождающимся MainWindow.
            if (_services.GetService<ITrayIconService>() is System.IDisposable trayDisposable)
            {
                trayDisposable.Dispose();
            }

            _services.GetService<IGlobalHotkeyService>()?.Dispose();

            if (_services.GetService<IAppStatusNotifier>() is System.IDisposable notifierDisposable)
            {
                notifierDisposable.Dispose();
            }

            // ViewModel'и-диспозеры освобождаем явно: они подписаны на события singleton'ов,
            // которые остаются живыми до завершения DI-контейнера.
            if (_services.GetService<ViewModels.Bypass.BypassViewModel>() is System.IDisposable bypassDisposable)
            {
                bypassDisposable.Dispose();
            }

            if (_services.GetService<ViewModels.Telegram.TelegramViewModel>() is System.IDisposable telegramDisposable)
            {
                telegramDisposable.Dispose();
            }

            if (_services.GetService<ViewModels.Logs.LogViewModel>() is System.IDisposable logDisposable)
            {
                logDisposable.Dispose();
            }

            if (_services.GetService<Detour.Services.Telegram.ITelegramProxyHostService>() is System.IDisposable telegramHostDisposable)
            {
                telegramHostDisposable.Dispose();
            }

            if (_services.GetService<IFileLogService>() is System.IDisposable fileLogDisposable)
            {
                fileLogDisposable.Dispose();
            }

            if (_services.GetService<IStabilityHistoryService>() is System.IDisposable stabilityDisposable)
            {
                stabilityDisposable.Dispose();
            }

            if (_services.GetService<ViewModels.Settings.SettingsViewModel>() is System.IDisposable settingsDisposable)
            {
                settingsDisposable.Dispose();
            }
        }

        // Released after all services are torn down, so a new launch cannot take ownership while
        // this process is still shutting down.
        _singleInstance.Dispose();
        base.OnExit(e);
    }
}
