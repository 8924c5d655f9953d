/*
 * Builds the application's dependency-injection container: services and most view models are
 * singletons, while windows, views and a few view models are transient. Configure registers the
 * three groups in turn and returns the built provider. Factory registrations for navigation, the
 * lazy coordinator and the onboarding window capture the provider so they can resolve types later.
 */
using Detour.Infrastructure.Navigation;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.Services.Telegram;
using Detour.Models.Zapret;
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;
using Detour.ViewModels.Home;

namespace Detour.Infrastructure.DependencyInjection;

public static class ServiceConfigurator
{
    /// <summary>
    /// No type is registered twice, so the group order does not affect resolution; the provider is
    /// built without validation, so a missing dependency surfaces only when a type needing it is
    /// first resolved.
    /// </summary>
    public static IServiceProvider Configure()
    {
        var services = new ServiceCollection();
        RegisterServices(services);
        RegisterViewModels(services);
        RegisterViews(services);
        return services.BuildServiceProvider();
    }

    private static void RegisterServices(IServiceCollection services)
    {
        // NavigationService is given the provider itself rather than individual dependencies;
        // since this is a singleton factory, that is the root provider.
        services.AddSingleton<INavigationService>(provider =>
        {
            return new NavigationService(provider);
        });

        services.AddSingleton<INavigationCoordinator, NavigationCoordinator>();
        // Resolves the same singleton coordinator, but only on first .Value, so a constructor can
        // take Lazy<INavigationCoordinator> without building the coordinator and its dependencies
        // at that moment.
        services.AddSingleton<Lazy<INavigationCoordinator>>(provider =>
            new Lazy<INavigationCoordinator>(() => provider.GetRequiredService<INavigationCoordinator>()));

        // Each interface maps to one shared instance created on first resolution and disposed with
        // the provider if it implements IDisposable.
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<ILicenseRevocationService, LicenseRevocationService>();
        services.AddSingleton<IRemoteLicenseService, RemoteLicenseService>();
        services.AddSingleton<IInstallRegistrationService, InstallRegistrationService>();
        services.AddSingleton<ILicenseSyncService, LicenseSyncService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseRefreshService, LicenseRefreshService>();
        services.AddSingleton<ILicenseAdminService, LicenseAdminService>();
        services.AddSingleton<IDeveloperLicenseService, DeveloperLicenseService>();
        services.AddSingleton<IDeveloperUnlockService, DeveloperUnlockService>();
        services.AddSingleton<IThemeService, ThemeService>();
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<IChangelogService, ChangelogService>();
        services.AddSingleton<IStrategyComparisonService, StrategyComparisonService>();
        services.AddSingleton<IBypassScheduleService, BypassScheduleService>();
        services.AddSingleton<IStabilityHistoryService, StabilityHistoryService>();
        services.AddSingleton<IStrategyHistoryService, StrategyHistoryService>();
        services.AddSingleton<IEventHistoryService, EventHistoryService>();
        services.AddSingleton<IInfrastructureStatusService, InfrastructureStatusService>();
        services.AddSingleton<ICurlAvailabilityService, CurlAvailabilityService>();
        services.AddSingleton<IFileLogService, FileLogService>();
        services.AddSingleton<IAppUpdateService, AppUpdateService>();
        services.AddSingleton<ISupportBundleService, SupportBundleService>();
        services.AddSingleton<IQuickFixService, QuickFixService>();
        services.AddSingleton<ISpeedTestService, SpeedTestService>();
        services.AddSingleton<IOnboardingFlowService, OnboardingFlowService>();

        // The factory is a singleton, but each call resolves the transient OnboardingWindow and so
        // yields a new window; a closed WPF window cannot be shown again, so reusing one would
        // fail.
        services.AddSingleton<Func<Views.Onboarding.OnboardingWindow>>(sp => () =>
            sp.GetRequiredService<Views.Onboarding.OnboardingWindow>());
        services.AddSingleton<IBypassHealthMonitorService, BypassHealthMonitorService>();
        services.AddSingleton<IWindowsAutostartService, WindowsAutostartService>();
        services.AddSingleton<IAppStatusNotifier, AppStatusNotifier>();
        services.AddSingleton<IAppNotificationService, AppNotificationService>();
        // Registered by concrete type, so consumers must request these classes directly, not an
        // interface.
        services.AddSingleton<Detour.ViewModels.Shell.ToastHostViewModel>();
        services.AddSingleton<Detour.ViewModels.Shell.AppTourViewModel>();
        services.AddSingleton<ITrayIconService, TrayIconService>();
        services.AddSingleton<ISmartNotificationService, SmartNotificationService>();
        services.AddSingleton<ITrialUsageService, TrialUsageService>();
        services.AddSingleton<INetworkTuneService, NetworkTuneService>();
        services.AddSingleton<IErrorGuideService, ErrorGuideService>();
        services.AddSingleton<IGlobalHotkeyService, GlobalHotkeyService>();
        services.AddSingleton<IZapretPaths, ZapretPaths>();
        services.AddSingleton<IZapretBootstrapService, ZapretBootstrapService>();
        // Registered only as its concrete class; asking for an interface type will not find it.
        services.AddSingleton<StrategyCatalogService>();
        services.AddSingleton<IZapretStatusService, ZapretStatusService>();
        services.AddSingleton<IZapretStrategyService, ZapretStrategyService>();
        services.AddSingleton<IWinwsArgumentsBuilder, WinwsArgumentsBuilder>();
        services.AddSingleton<IWinwsProcessService, WinwsProcessService>();
        services.AddSingleton<ILegacyBypassCleanupService, LegacyBypassCleanupService>();
        services.AddSingleton<IZapretPreflightService, ZapretPreflightService>();
        services.AddSingleton<IZapretRunnerService, ZapretRunnerService>();
        services.AddSingleton<IZapretSettingsService, ZapretSettingsService>();
        services.AddSingleton<IZapretUserExcludeListService, ZapretUserExcludeListService>();
        services.AddSingleton<IZapretConnectivityService, ZapretConnectivityService>();
        services.AddSingleton<IZapretDiagnosticsService, ZapretDiagnosticsService>();
        services.AddSingleton<IZapretRemoteSyncService, ZapretRemoteSyncService>();
        services.AddSingleton<IZapretListsUpdateService, ZapretListsUpdateService>();
        services.AddSingleton<IZapretStrategyPickerService, ZapretStrategyPickerService>();
        services.AddSingleton<IProviderProfileService, ProviderProfileService>();
        services.AddSingleton<IScenarioProfileService, ScenarioProfileService>();
        services.AddSingleton<IBypassAutoStartService, BypassAutoStartService>();
        services.AddSingleton<ITelegramProxyPaths, TelegramProxyPaths>();
        services.AddSingleton<ITelegramProxyBootstrapService, TelegramProxyBootstrapService>();
        services.AddSingleton<ITelegramProxyHostService, TelegramProxyHostService>();
        services.AddSingleton<ITelegramProxyLinkService, TelegramProxyLinkService>();
        services.AddSingleton<ITelegramProxyRunnerService, TelegramProxyRunnerService>();
        services.AddSingleton<ITelegramAutoStartService, TelegramAutoStartService>();

    }

    /// <summary>
    /// Singleton view models return the same instance on every resolve, so their state persists for
    /// the provider's lifetime.
    /// </summary>
    private static void RegisterViewModels(IServiceCollection services)
    {
        services.AddSingleton<Detour.ViewModels.MainViewModel>();
        services.AddSingleton<Detour.ViewModels.Home.HomeViewModel>();
        services.AddSingleton<Detour.ViewModels.Home.StabilityDetailViewModel>();
        services.AddSingleton<Detour.ViewModels.Bypass.BypassViewModel>();
        services.AddSingleton<Detour.ViewModels.AutoPick.AutoPickViewModel>();
        services.AddSingleton<Detour.ViewModels.SpeedTest.SpeedTestViewModel>();
        services.AddSingleton<Detour.ViewModels.Telegram.TelegramViewModel>();
        services.AddSingleton<Detour.ViewModels.Logs.LogViewModel>();
        services.AddSingleton<Detour.ViewModels.Diagnostics.DiagnosticsViewModel>();
        services.AddSingleton<Detour.ViewModels.Settings.DeveloperLicenseViewModel>();
        // Transient: each resolution gets a fresh view model, so a window that requests one starts
        // with no state from earlier use.
        services.AddTransient<Detour.ViewModels.Settings.DeveloperUnlockViewModel>();
        services.AddSingleton<Detour.ViewModels.Settings.SettingsViewModel>();
        services.AddTransient<Detour.ViewModels.Activation.ActivationViewModel>();
        services.AddTransient<Detour.ViewModels.Onboarding.OnboardingViewModel>();
    }

    /// <summary>
    /// Each resolution creates a new view or window, while any singleton it depends on is still the
    /// shared instance.
    /// </summary>
    private static void RegisterViews(IServiceCollection services)
    {
        // A singleton that took one of these windows in its constructor would keep that single
        // instance for good; the Func factory above is how a singleton gets a fresh one.
        services.AddTransient<Views.Activation.ActivationWindow>();
        services.AddTransient<Views.Onboarding.OnboardingWindow>();
        services.AddTransient<Views.MainWindow>();
        services.AddTransient<Views.Home.HomeView>();
        services.AddTransient<Views.Home.StabilityDetailView>();
        services.AddTransient<Views.Bypass.BypassView>();
        services.AddTransient<Views.AutoPick.AutoPickView>();
        services.AddTransient<Views.Telegram.TelegramView>();
        services.AddTransient<Views.Logs.LogView>();
        services.AddTransient<Views.Diagnostics.DiagnosticsView>();
        services.AddTransient<Views.Developer.DeveloperView>();
        services.AddTransient<Views.Developer.DeveloperUnlockWindow>();
        services.AddTransient<Views.Settings.SettingsView>();
        services.AddTransient<Views.Update.UpdateWindow>();
        services.AddTransient<Views.Changelog.ChangelogWindow>();
    }
}
