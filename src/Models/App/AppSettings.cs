using Detour.Models.Zapret;

namespace Detour.Models.App;

/// <summary>
/// Persisted user settings. When a saved file lacks a property, System.Text.Json leaves the
/// initializer value, so these initializers act as defaults.
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// Reads as 0 when the saved file has no version.
    /// </summary>
    public int SettingsVersion { get; set; }
    public string? LastStrategyId { get; set; }
    public string? FavoriteStrategyId { get; set; }
    /// <summary>
    /// New settings start with an empty list, not null.
    /// </summary>
    public List<StrategyHistoryEntry> StrategyHistory { get; set; } = [];

    // Bypass control / watchdog / hotkeys / updates.
    public bool AutoStartBypassOnLaunch { get; set; }
    public bool AutoStartWithWindows { get; set; }
    public bool AutoRestartOnCrash { get; set; }
    public bool MinimizeToTrayOnClose { get; set; }
    public bool HotkeysEnabled { get; set; }
    /// <summary>
    /// Default hotkey bindings, stored as text.
    /// </summary>
    public string HotkeyStartBypass { get; set; } = "Ctrl+Alt+S";
    public string HotkeyStopBypass { get; set; } = "Ctrl+Alt+X";
    public string HotkeyToggleBypass { get; set; } = "Ctrl+Alt+B";
    public string HotkeyShowWindow { get; set; } = "Ctrl+Alt+O";
    public bool EnableHealthMonitor { get; set; }
    public int HealthMonitorIntervalMinutes { get; set; } = 5;
    public bool HealthMonitorAutoRestart { get; set; }
    public bool CheckUpdatesOnStartup { get; set; }
    public bool EnableNotifications { get; set; }
    public bool HasCompletedOnboarding { get; set; }
    public bool HasCompletedAppTour { get; set; }
    public string? SelectedProviderId { get; set; }

    // UI.
    public bool IsMiniMode { get; set; }
    /// <summary>
    /// Defaults to following the system theme.
    /// </summary>
    public AppTheme Theme { get; set; } = AppTheme.System;
    /// <summary>
    /// Nullable so a window never placed or sized can be told apart from a real 0.
    /// </summary>
    public double? WindowLeft { get; set; }
    public double? WindowTop { get; set; }
    public double? WindowWidth { get; set; }
    public double? WindowHeight { get; set; }
    /// <summary>Last normal (non mini) window size. Restored on Restore from mini.</summary>
    public double? NormalWindowWidth { get; set; }
    public double? NormalWindowHeight { get; set; }

    // Telegram proxy.
    public string? TelegramProxySecret { get; set; }
    /// <summary>
    /// Reads as 0 when unset, since int defaults to 0.
    /// </summary>
    public int TelegramProxyPort { get; set; }
    public string? TelegramProxyHost { get; set; }
    public bool AutoStartTelegramProxy { get; set; }
    /// <summary>When every WebSocket domain of a DC fails, connect to the DC directly over TCP :443.</summary>
    public bool TelegramCfProxyFallback { get; set; } = true;

    /// <summary>SNI domain for ee (fake-TLS) secrets. The proxy offers no ee secret, so nothing reads it.</summary>
    public string? TelegramFakeTlsDomain { get; set; }
    /// <summary>"dc:ip" lines, e.g. "2:149.154.167.220": the address a DC's WebSocket domains are reached through.</summary>
    public List<string> TelegramDcIps { get; set; } = [];

    /// <summary>
    /// English unless the user picks another language.
    /// </summary>
    public AppLanguage Language { get; set; } = AppLanguage.English;

    /// <summary>Last app version the user has seen the What's New modal for.
    /// Empty / null triggers a fresh-install splash.</summary>
    public string? LastSeenVersion { get; set; }

    /// <summary>When true, bypass starts at <see cref="ScheduleStartTime"/> and
    /// stops at <see cref="ScheduleStopTime"/> (24-h "HH:mm" strings).</summary>
    public bool EnableBypassSchedule { get; set; }
    /// <summary>
    /// Stored as plain strings, so this class does not check the format.
    /// </summary>
    public string ScheduleStartTime { get; set; } = "09:00";
    public string ScheduleStopTime { get; set; } = "23:00";

    /// <summary>When true, the manager rotates to the next-best working strategy
    /// in the background after a configurable streak of health-probe failures.</summary>
    public bool EnableAdaptiveStrategy { get; set; }

    /// <summary>Currently-active usage scenario id, or null if none set.
    /// Populated by the scenario picker and consumed by ScenarioEngine on
    /// the next bypass-start.</summary>
    public string? SelectedScenarioId { get; set; }

    /// <summary>RKN speedtest.ru server id chosen by the user; null = fastest by probe latency.</summary>
    public string? SpeedTestServerId { get; set; }

    /// <summary>Last two-strategy comparison results (A/B baseline test).</summary>
    public List<StrategyComparisonEntry> StrategyComparisons { get; set; } = [];

    /// <summary>
    /// Domains the user wants excluded from the GF (domain-suffix) profile, even
    /// if they're in DomainData.Blocklist. Stored as hostnames (no leading dot).
    /// </summary>
    public List<string> BypassExcludeDomains { get; set; } = [];
}
