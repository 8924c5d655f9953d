/*
 * Holds the settings page's text as init-only string properties that default to empty. Blank lines
 * and section comments group them into section titles, list and filter options, service and
 * schedule actions, startup and monitoring toggles, maintenance tools, section headers and hotkey
 * controls. Many entries come in pairs with a Hint twin, such as ListsHint or CheckUpdatesHint.
 */
namespace Detour.Core.Localization;

public sealed class SettingsUiStrings
{
    /// <summary>
    /// These short titles overlap in topic with the Section entries further down, but they are
    /// separate properties, so changing one does not change the other.
    /// </summary>
    public string Startup { get; init; } = string.Empty;
    public string Service { get; init; } = string.Empty;
    public string Monitoring { get; init; } = string.Empty;
    public string Schedule { get; init; } = string.Empty;
    public string Language { get; init; } = string.Empty;

    public string About { get; init; } = string.Empty;
    public string License { get; init; } = string.Empty;

    /// <summary>
    /// The option labels for the game filter and ipset modes named here live in FilterStrings, not
    /// in this class.
    /// </summary>
    public string Lists { get; init; } = string.Empty;
    public string ListsHint { get; init; } = string.Empty;
    public string Curl { get; init; } = string.Empty;
    public string GameFilter { get; init; } = string.Empty;
    public string BypassExcludeDomains { get; init; } = string.Empty;
    public string BypassExcludeDomainsHint { get; init; } = string.Empty;
    public string IpSetFilter { get; init; } = string.Empty;
    public string OwnershipNotice { get; init; } = string.Empty;
    public string AutoSavedHint { get; init; } = string.Empty;

    public string InstallService { get; init; } = string.Empty;
    public string RemoveService { get; init; } = string.Empty;
    public string UpdateLists { get; init; } = string.Empty;
    public string CheckCurl { get; init; } = string.Empty;
    /// <summary>
    /// ScheduleStart and ScheduleStop sit beside ScheduleEnable. The Started and Stopped texts are
    /// held separately in ScheduleStrings.
    /// </summary>
    public string ScheduleEnable { get; init; } = string.Empty;
    public string ScheduleStart { get; init; } = string.Empty;
    public string ScheduleStop { get; init; } = string.Empty;
    public string ScheduleHint { get; init; } = string.Empty;
    public string AdaptiveStrategy { get; init; } = string.Empty;
    public string AdaptiveStrategyHint { get; init; } = string.Empty;

    public string AutoStartBypassOnLaunch { get; init; } = string.Empty;
    public string AutoStartWithWindows { get; init; } = string.Empty;
    public string AutoRestartOnCrash { get; init; } = string.Empty;
    public string MinimizeToTrayOnClose { get; init; } = string.Empty;
    /// <summary>
    /// The health-monitor settings cover background running, interval and auto-restart. The
    /// monitor's own messages live in HealthMonitorStrings.
    /// </summary>
    public string HealthMonitorBackground { get; init; } = string.Empty;
    public string HealthMonitorInterval { get; init; } = string.Empty;
    public string HealthMonitorAutoRestart { get; init; } = string.Empty;

    // Theme
    public string Theme { get; init; } = string.Empty;

    // Updates
    public string CheckUpdatesOnStartup { get; init; } = string.Empty;

    public string EnableNotifications { get; init; } = string.Empty;
    public string Maintenance { get; init; } = string.Empty;
    public string CheckUpdates { get; init; } = string.Empty;
    public string CheckUpdatesHint { get; init; } = string.Empty;
    public string SupportBundle { get; init; } = string.Empty;
    public string SupportBundleHint { get; init; } = string.Empty;
    public string OpenLogsFolder { get; init; } = string.Empty;
    public string OpenLogsFolderHint { get; init; } = string.Empty;

    // Section headers + changelog + legacy cleanup
    public string SectionAbout { get; init; } = string.Empty;
    /// <summary>
    /// There are six Section headers, including SectionDeveloper, whose panel text is held in
    /// DeveloperPanelStrings.
    /// </summary>
    public string SectionStartup { get; init; } = string.Empty;
    public string SectionBypass { get; init; } = string.Empty;
    public string SectionLicense { get; init; } = string.Empty;
    public string SectionMaintenance { get; init; } = string.Empty;
    public string SectionDeveloper { get; init; } = string.Empty;
    public string ChangelogShowAll { get; init; } = string.Empty;
    public string ChangelogShowLess { get; init; } = string.Empty;
    /// <summary>
    /// Each action in this group has a Hint twin, and UninstallApp and ActivateWindows follow the
    /// same pattern.
    /// </summary>
    public string RemoveLegacyServices { get; init; } = string.Empty;
    public string RemoveLegacyServicesHint { get; init; } = string.Empty;
    public string UninstallApp { get; init; } = string.Empty;
    public string UninstallAppHint { get; init; } = string.Empty;
    public string ActivateWindows { get; init; } = string.Empty;
    public string ActivateWindowsHint { get; init; } = string.Empty;

    // Global hotkeys
    public string HotkeysTitle { get; init; } = string.Empty;
    public string HotkeysHint { get; init; } = string.Empty;
    public string HotkeysEnabled { get; init; } = string.Empty;
    /// <summary>
    /// The four hotkey actions share one set of recording entries: HotkeyPressToRecord,
    /// HotkeyNotSet and HotkeyClear.
    /// </summary>
    public string HotkeyStartBypass { get; init; } = string.Empty;
    public string HotkeyStopBypass { get; init; } = string.Empty;
    public string HotkeyToggleBypass { get; init; } = string.Empty;
    public string HotkeyShowWindow { get; init; } = string.Empty;
    public string HotkeyPressToRecord { get; init; } = string.Empty;
    public string HotkeyNotSet { get; init; } = string.Empty;
    public string HotkeyClear { get; init; } = string.Empty;
}
