/*
 * Holds the application's user-facing text as a tree of sealed classes. LocalizedStrings is the
 * root, and each of its properties is a section object with one string per label, title or message
 * for one area of the interface. Every string declared here defaults to string.Empty and every
 * section on the root defaults to a new instance. As a result, text not supplied at initialization
 * reads as empty rather than null, and a chained read such as Nav.Home never meets a null section.
 * All accessors are init, so the tree is fixed once built and changing language means building a
 * new one.
 */
namespace Detour.Core.Localization;

/// <summary>
/// Root of the string tree; it carries no behaviour and only stores the sections handed to it in an
/// object initializer. Because the class is not a record, it has no with-expression copy, so
/// replacing a single section means constructing a whole new root with the other sections passed
/// along.
/// </summary>
public sealed class LocalizedStrings
{
    /// <summary>
    /// Tagline is the only plain string on the root; every other member is a section object, so new
    /// standalone text normally goes into a section instead.
    /// </summary>
    public string Tagline { get; init; } = string.Empty;
    /// <summary>
    /// Each section is created eagerly with new(), so even a root built with no initializer at all
    /// exposes empty sections whose strings are all empty.
    /// </summary>
    public NavStrings Nav { get; init; } = new();
    public PageStrings Pages { get; init; } = new();
    public HomeStrings Home { get; init; } = new();
    public BypassStrings Bypass { get; init; } = new();
    public LogsStrings Logs { get; init; } = new();
    public TelegramStrings Telegram { get; init; } = new();
    public DiagnosticsStrings Diagnostics { get; init; } = new();
    public SettingsMessagesStrings SettingsMessages { get; init; } = new();
    public OnboardingStrings Onboarding { get; init; } = new();
    public TourStrings Tour { get; init; } = new();
    public ActivationStrings Activation { get; init; } = new();
    public SettingsUiStrings SettingsUi { get; init; } = new();
    public DiagnosticsUiStrings DiagnosticsUi { get; init; } = new();
    public StatusStrings Status { get; init; } = new();
    /// <summary>
    /// These sections are also constructed with new(), which compiles only while each of their
    /// types keeps an accessible parameterless constructor.
    /// </summary>
    public FilterStrings Filters { get; init; } = new();
    public ScenarioStrings Scenarios { get; init; } = new();
    public ScheduleStrings Schedule { get; init; } = new();
    public ChangelogStrings Changelog { get; init; } = new();
    public LicenseAdminStrings LicenseAdmin { get; init; } = new();
    public DeveloperPanelStrings DeveloperPanel { get; init; } = new();
    public ShellStrings Shell { get; init; } = new();
    public TrayStrings Tray { get; init; } = new();
    public LicenseStrings License { get; init; } = new();
    public CommonStrings Common { get; init; } = new();
    public UpdateStrings Update { get; init; } = new();
    public QuickFixStrings QuickFix { get; init; } = new();
    public SpeedTestStrings SpeedTest { get; init; } = new();
    public AutoPickStrings AutoPick { get; init; } = new();
    public HealthMonitorStrings HealthMonitor { get; init; } = new();
    public WinwsLogStrings WinwsLog { get; init; } = new();
    public EventsStrings Events { get; init; } = new();
}

/// <summary>
/// Labels for the navigation area; it mixes item labels, group headings and status words in one
/// flat class, with nothing tying an item to its group.
/// </summary>
public sealed class NavStrings
{
    public string Home { get; init; } = string.Empty;
    public string Bypass { get; init; } = string.Empty;
    public string Telegram { get; init; } = string.Empty;
    public string Logs { get; init; } = string.Empty;
    public string Diagnostics { get; init; } = string.Empty;
    public string Developer { get; init; } = string.Empty;
    public string Settings { get; init; } = string.Empty;
    public string AutoPick { get; init; } = string.Empty;
    public string SpeedTest { get; init; } = string.Empty;
    public string ComingSoon { get; init; } = string.Empty;
    /// <summary>
    /// The three Group properties are independent strings; which items fall under which heading is
    /// not encoded here.
    /// </summary>
    public string GroupOverview { get; init; } = string.Empty;
    public string GroupTools { get; init; } = string.Empty;
    public string GroupSystem { get; init; } = string.Empty;
    public string BrandSub { get; init; } = string.Empty;
    /// <summary>
    /// StatusOnline and StatusOffline form a pair, and if only one is supplied the other stays
    /// empty and shows blank text.
    /// </summary>
    public string StatusOnline { get; init; } = string.Empty;
    public string StatusOffline { get; init; } = string.Empty;
}

/// <summary>
/// Title and subtitle text per page, kept as ten Title/Subtitle pairs. A new page should get both
/// members, otherwise its subtitle silently defaults to empty.
/// </summary>
public sealed class PageStrings
{
    public string HomeTitle { get; init; } = string.Empty;
    public string HomeSubtitle { get; init; } = string.Empty;
    public string BypassTitle { get; init; } = string.Empty;
    public string BypassSubtitle { get; init; } = string.Empty;
    public string TelegramTitle { get; init; } = string.Empty;
    public string TelegramSubtitle { get; init; } = string.Empty;
    public string LogsTitle { get; init; } = string.Empty;
    public string LogsSubtitle { get; init; } = string.Empty;
    public string DiagnosticsTitle { get; init; } = string.Empty;
    public string DiagnosticsSubtitle { get; init; } = string.Empty;
    public string DeveloperTitle { get; init; } = string.Empty;
    public string DeveloperSubtitle { get; init; } = string.Empty;
    public string SettingsTitle { get; init; } = string.Empty;
    public string SettingsSubtitle { get; init; } = string.Empty;
    public string AutoPickTitle { get; init; } = string.Empty;
    public string AutoPickSubtitle { get; init; } = string.Empty;
    public string SpeedTestTitle { get; init; } = string.Empty;
    public string SpeedTestSubtitle { get; init; } = string.Empty;
    /// <summary>
    /// The Stability pair has a page title and subtitle here but no matching entry in NavStrings,
    /// so its labels come only from this section and HomeStrings.
    /// </summary>
    public string StabilityTitle { get; init; } = string.Empty;
    public string StabilitySubtitle { get; init; } = string.Empty;
}

/// <summary>
/// Text for the home screen, the largest section. It covers the description block, service names,
/// the stability view, quick-access cards, start and stop messages and event history.
/// </summary>
public sealed class HomeStrings
{
    public string Description { get; init; } = string.Empty;
    public string DescriptionLead { get; init; } = string.Empty;
    /// <summary>
    /// The description points are four fixed slots rather than a list, so adding a fifth point
    /// needs a new property; an unused slot simply stays empty.
    /// </summary>
    public string DescriptionPoint1 { get; init; } = string.Empty;
    public string DescriptionPoint2 { get; init; } = string.Empty;
    public string DescriptionPoint3 { get; init; } = string.Empty;
    public string DescriptionPoint4 { get; init; } = string.Empty;
    /// <summary>
    /// Service display names live here and are separate from the Bypass tag labels such as
    /// TagDiscord, so renaming a service in one place does not change the other.
    /// </summary>
    public string ServiceDiscord { get; init; } = string.Empty;
    public string ServiceYoutube { get; init; } = string.Empty;
    public string ServiceTelegram { get; init; } = string.Empty;
    public string ConnectivityTitle { get; init; } = string.Empty;
    public string StabilityTitle { get; init; } = string.Empty;
    public string StabilityHint { get; init; } = string.Empty;
    public string StabilityBack { get; init; } = string.Empty;
    public string StabilityChartTitle { get; init; } = string.Empty;
    public string StabilityHistoryTitle { get; init; } = string.Empty;
    public string StabilityEmpty { get; init; } = string.Empty;
    public string StabilityAverageLabel { get; init; } = string.Empty;
    public string StabilityAveragePingLabel { get; init; } = string.Empty;
    public string StabilityTotalChecksLabel { get; init; } = string.Empty;
    public string StabilityLastCheckLabel { get; init; } = string.Empty;
    public string StabilityPingColumn { get; init; } = string.Empty;
    /// <summary>
    /// StabilityPingValue and StabilityPingUnavailable are independent strings. Nothing in this
    /// class picks between them, and an unset one yields empty text rather than a fallback.
    /// </summary>
    public string StabilityPingValue { get; init; } = string.Empty;
    public string StabilityPingUnavailable { get; init; } = string.Empty;
    public string StabilityDiscordPing { get; init; } = string.Empty;
    public string StabilityYoutubePing { get; init; } = string.Empty;
    /// <summary>
    /// Six status words (Excellent, Partial, Poor, Off, Slow, VerySlow) are stored side by side
    /// with no ordering or thresholds. Ranking them is not expressed here, so adding a level means
    /// adding a property.
    /// </summary>
    public string StabilityStatusExcellent { get; init; } = string.Empty;
    public string StabilityStatusPartial { get; init; } = string.Empty;
    public string StabilityStatusPoor { get; init; } = string.Empty;
    public string StabilityStatusOff { get; init; } = string.Empty;
    public string StabilityStatusSlow { get; init; } = string.Empty;
    public string StabilityStatusVerySlow { get; init; } = string.Empty;
    public string StrategiesTitle { get; init; } = string.Empty;
    public string StrategiesHint { get; init; } = string.Empty;
    public string SmartSetupTitle { get; init; } = string.Empty;
    public string SmartSetupHint { get; init; } = string.Empty;
    public string QuickAccessTitle { get; init; } = string.Empty;
    /// <summary>
    /// Each quick-access card has its own Title/Description pair, five cards in all, mirroring the
    /// per-page pairs in PageStrings but as separate strings.
    /// </summary>
    public string BypassCardTitle { get; init; } = string.Empty;
    public string BypassCardDescription { get; init; } = string.Empty;
    public string TelegramCardTitle { get; init; } = string.Empty;
    public string TelegramCardDescription { get; init; } = string.Empty;
    public string DiagnosticsCardTitle { get; init; } = string.Empty;
    public string DiagnosticsCardDescription { get; init; } = string.Empty;
    public string SettingsCardTitle { get; init; } = string.Empty;
    public string SettingsCardDescription { get; init; } = string.Empty;
    public string LogsCardTitle { get; init; } = string.Empty;
    public string LogsCardDescription { get; init; } = string.Empty;
    public string ConnectivityBypass { get; init; } = string.Empty;
    public string QuickStart { get; init; } = string.Empty;
    public string QuickStop { get; init; } = string.Empty;
    public string Refresh { get; init; } = string.Empty;
    public string Configure { get; init; } = string.Empty;
    /// <summary>
    /// Cancel and Refresh here are independent of the same-named members in BypassStrings and
    /// TelegramStrings, so each screen's button can carry its own translation. Filling one leaves
    /// the others empty.
    /// </summary>
    public string Cancel { get; init; } = string.Empty;
    public string CheckingStatus { get; init; } = string.Empty;
    public string StrategyUnavailable { get; init; } = string.Empty;
    public string StrategySelected { get; init; } = string.Empty;
    public string NoStrategiesForStart { get; init; } = string.Empty;
    /// <summary>
    /// BypassStartedNamed is held as plain text like every other member; nothing here checks its
    /// content, so any placeholder it carries is stored exactly as supplied.
    /// </summary>
    public string BypassStartedNamed { get; init; } = string.Empty;
    public string BypassStoppedMessage { get; init; } = string.Empty;
    public string SmartSetupInProgress { get; init; } = string.Empty;
    public string SmartSetupCancelled { get; init; } = string.Empty;
    public string EventHistoryTitle { get; init; } = string.Empty;
    public string EventHistoryEmpty { get; init; } = string.Empty;
    /// <summary>
    /// The TelegramOnly label, hint and started message are a set for one feature, and all three
    /// need values for that feature's text to appear complete.
    /// </summary>
    public string TelegramOnlyLabel { get; init; } = string.Empty;
    public string TelegramOnlyHint { get; init; } = string.Empty;
    public string TelegramOnlyStarted { get; init; } = string.Empty;
}

/// <summary>
/// Text for the bypass screen: strategy and provider selection, scenario selection, start/stop/test
/// controls, the comparison tab, the log panel and strategy tag filters.
/// </summary>
public sealed class BypassStrings
{
    public string StrategyLabel { get; init; } = string.Empty;
    public string StrategySearchPlaceholder { get; init; } = string.Empty;
    /// <summary>
    /// Provider and Scenario each follow the same five-string shape (Label, Hint, Apply, Applied,
    /// NotFound). A third selector of the same kind would need all five to match.
    /// </summary>
    public string ProviderLabel { get; init; } = string.Empty;
    public string ProviderHint { get; init; } = string.Empty;
    public string ApplyProvider { get; init; } = string.Empty;
    public string ProviderApplied { get; init; } = string.Empty;
    public string ProviderNotFound { get; init; } = string.Empty;
    public string ScenarioLabel { get; init; } = string.Empty;
    public string ScenarioHint { get; init; } = string.Empty;
    public string ApplyScenario { get; init; } = string.Empty;
    public string ScenarioApplied { get; init; } = string.Empty;
    public string ScenarioNotFound { get; init; } = string.Empty;
    public string Refresh { get; init; } = string.Empty;
    public string Start { get; init; } = string.Empty;
    public string Stop { get; init; } = string.Empty;
    public string AutoPick { get; init; } = string.Empty;
    public string TestStrategy { get; init; } = string.Empty;
    public string TestProgress { get; init; } = string.Empty;
    public string TestCompleted { get; init; } = string.Empty;
    public string TestFailed { get; init; } = string.Empty;
    /// <summary>
    /// The three tab captions are plain strings with no index, so tab order is not decided by this
    /// class.
    /// </summary>
    public string TabControl { get; init; } = string.Empty;
    public string TabStrategies { get; init; } = string.Empty;
    public string TabComparison { get; init; } = string.Empty;
    public string ComparisonTitle { get; init; } = string.Empty;
    public string ComparisonHint { get; init; } = string.Empty;
    /// <summary>
    /// Five comparison column headers; adding a column to the table means adding a property here,
    /// since headers are not a collection.
    /// </summary>
    public string ComparisonColStrategy { get; init; } = string.Empty;
    public string ComparisonColHttp { get; init; } = string.Empty;
    public string ComparisonColPing { get; init; } = string.Empty;
    public string ComparisonColScore { get; init; } = string.Empty;
    public string ComparisonColWhen { get; init; } = string.Empty;
    public string Cancel { get; init; } = string.Empty;
    public string Clear { get; init; } = string.Empty;
    public string Copy { get; init; } = string.Empty;
    public string Export { get; init; } = string.Empty;
    public string SetFavorite { get; init; } = string.Empty;
    /// <summary>
    /// ServiceFormat is stored verbatim; despite its name nothing here formats anything, and a
    /// value missing from the language data is empty.
    /// </summary>
    public string ServiceFormat { get; init; } = string.Empty;
    /// <summary>
    /// These log-panel strings duplicate the ones in LogsStrings under different names (LogCopied
    /// versus Copied, LogSaved versus Saved). Changing text in one section leaves the other
    /// untouched.
    /// </summary>
    public string LogEmptyHint { get; init; } = string.Empty;
    public string LogTitle { get; init; } = string.Empty;
    public string LogEmpty { get; init; } = string.Empty;
    public string LogCopied { get; init; } = string.Empty;
    public string LogSaved { get; init; } = string.Empty;
    public string ExportDialogTitle { get; init; } = string.Empty;
    public string FavoriteSaved { get; init; } = string.Empty;
    public string Started { get; init; } = string.Empty;
    public string StrategySwitched { get; init; } = string.Empty;
    /// <summary>
    /// Restarting and Restarted describe two moments of one restart and are set separately, so one
    /// can be filled while the other remains empty.
    /// </summary>
    public string Restarting { get; init; } = string.Empty;
    public string Restarted { get; init; } = string.Empty;
    public string CrashUnexpected { get; init; } = string.Empty;
    public string AutoRestartFailed { get; init; } = string.Empty;
    public string SelectStrategy { get; init; } = string.Empty;
    public string ComponentsMissing { get; init; } = string.Empty;
    public string AutoPickFailed { get; init; } = string.Empty;
    public string AutoPickCancelled { get; init; } = string.Empty;
    public string AutoPickProgress { get; init; } = string.Empty;
    public string PickedStrategy { get; init; } = string.Empty;
    public string QuickPickLabel { get; init; } = string.Empty;
    public string StrategyTagsLabel { get; init; } = string.Empty;
    /// <summary>
    /// Eight tag captions, TagAll through TagVoice. Tags are fixed properties, so introducing a new
    /// tag requires a new member, and Mgts is kept exactly as named.
    /// </summary>
    public string TagAll { get; init; } = string.Empty;
    public string TagDiscord { get; init; } = string.Empty;
    public string TagYoutube { get; init; } = string.Empty;
    public string TagGaming { get; init; } = string.Empty;
    public string TagAlt { get; init; } = string.Empty;
    public string TagMgts { get; init; } = string.Empty;
    public string TagGeneral { get; init; } = string.Empty;
    public string TagVoice { get; init; } = string.Empty;
}

/// <summary>
/// Text for the standalone log viewer, with a source selector offering the bypass and Telegram
/// sources plus clear, copy and export actions.
/// </summary>
public sealed class LogsStrings
{
    /// <summary>
    /// SourceLabel heads the selector while BypassSource and TelegramSource name its two choices; a
    /// third source would need another property.
    /// </summary>
    public string SourceLabel { get; init; } = string.Empty;
    public string BypassSource { get; init; } = string.Empty;
    public string TelegramSource { get; init; } = string.Empty;
    public string EmptyHint { get; init; } = string.Empty;
    /// <summary>
    /// Empty and EmptyHint are separate, so one screen can show a short empty state and a longer
    /// hint independently.
    /// </summary>
    public string Empty { get; init; } = string.Empty;
    public string Copied { get; init; } = string.Empty;
    public string Saved { get; init; } = string.Empty;
    public string ExportDialogTitle { get; init; } = string.Empty;
    public string Clear { get; init; } = string.Empty;
    public string Copy { get; init; } = string.Empty;
    public string Export { get; init; } = string.Empty;
}

/// <summary>
/// Text for the Telegram screen: start/stop controls, link actions, its own log panel, connection
/// fields and an advanced block.
/// </summary>
public sealed class TelegramStrings
{
    public string Start { get; init; } = string.Empty;
    public string Stop { get; init; } = string.Empty;
    public string Refresh { get; init; } = string.Empty;
    public string CopyLink { get; init; } = string.Empty;
    public string OpenInTelegram { get; init; } = string.Empty;
    public string Clear { get; init; } = string.Empty;
    public string CopyLog { get; init; } = string.Empty;
    public string LogTitle { get; init; } = string.Empty;
    public string LogEmptyHint { get; init; } = string.Empty;
    public string ConnectionTitle { get; init; } = string.Empty;
    public string ConnectionHint { get; init; } = string.Empty;
    /// <summary>
    /// Server, port and secret entries are field captions only; no connection values are stored in
    /// this class.
    /// </summary>
    public string ServerLabel { get; init; } = string.Empty;
    public string PortLabel { get; init; } = string.Empty;
    public string SecretLabel { get; init; } = string.Empty;
    public string AutoStartLabel { get; init; } = string.Empty;
    /// <summary>
    /// CfFallbackLabel is kept exactly as named; like the other labels it defaults to empty when no
    /// text is supplied.
    /// </summary>
    public string CfFallbackLabel { get; init; } = string.Empty;
    public string Started { get; init; } = string.Empty;
    public string Stopped { get; init; } = string.Empty;
    public string LinkCopied { get; init; } = string.Empty;
    public string LogCopied { get; init; } = string.Empty;
    public string LogEmpty { get; init; } = string.Empty;
    /// <summary>
    /// Running/NotRunning and StatusActive/StatusIdle are two independent pairs, so a screen can
    /// show either wording and each pair must be filled on its own.
    /// </summary>
    public string Running { get; init; } = string.Empty;
    public string NotRunning { get; init; } = string.Empty;
    public string StatusActive { get; init; } = string.Empty;
    public string StatusIdle { get; init; } = string.Empty;
    /// <summary>
    /// The advanced block has a title, two label/hint pairs, a save button caption and a saved
    /// confirmation, and each is set independently.
    /// </summary>
    public string AdvancedTitle { get; init; } = string.Empty;
    public string DcIpsLabel { get; init; } = string.Empty;
    public string DcIpsHint { get; init; } = string.Empty;
    public string FakeTlsLabel { get; init; } = string.Empty;
    public string FakeTlsHint { get; init; } = string.Empty;
    public string AdvancedSaved { get; init; } = string.Empty;
    public string SaveAdvanced { get; init; } = string.Empty;
}

/// <summary>
/// Status and result messages for the diagnostics run, report export and bundle creation, plus two
/// report strings.
/// </summary>
public sealed class DiagnosticsStrings
{
    public string RunProgress { get; init; } = string.Empty;
    public string RunFirst { get; init; } = string.Empty;
    public string ReportCopied { get; init; } = string.Empty;
    public string ReportSaved { get; init; } = string.Empty;
    public string ExportDialogTitle { get; init; } = string.Empty;
    /// <summary>
    /// BundleCreating and BundleSaved describe the start and end of one operation, separate from
    /// the report export messages ReportCopied and ReportSaved.
    /// </summary>
    public string BundleCreating { get; init; } = string.Empty;
    public string BundleSaved { get; init; } = string.Empty;
    public string Cancelled { get; init; } = string.Empty;
    public string Completed { get; init; } = string.Empty;
    public string BypassRunning { get; init; } = string.Empty;
    public string BypassStopped { get; init; } = string.Empty;
    public string BfeStopped { get; init; } = string.Empty;
    public string TcpTimestampsOff { get; init; } = string.Empty;
    /// <summary>
    /// ReportHeader and ReportDate are stored like any other label; nothing here builds a report or
    /// formats a date.
    /// </summary>
    public string ReportHeader { get; init; } = string.Empty;
    public string ReportDate { get; init; } = string.Empty;
}

/// <summary>
/// Confirmation, status and error messages raised from settings actions, grouped by feature through
/// name prefixes rather than nested classes.
/// </summary>
public sealed class SettingsMessagesStrings
{
    /// <summary>
    /// Three service states are three separate strings, so showing the right one is outside this
    /// class and each needs its own translation.
    /// </summary>
    public string ServiceInstalledRunning { get; init; } = string.Empty;
    public string ServiceInstalledStopped { get; init; } = string.Empty;
    public string ServiceNotInstalled { get; init; } = string.Empty;
    public string UnknownStrategy { get; init; } = string.Empty;
    public string ThemeUpdated { get; init; } = string.Empty;
    public string LanguageUpdated { get; init; } = string.Empty;
    public string IpSetSaved { get; init; } = string.Empty;
    public string GameFilterSaved { get; init; } = string.Empty;
    public string BypassExcludeDomainsSaved { get; init; } = string.Empty;
    /// <summary>
    /// MachineIdCopied also exists in ActivationStrings; the two are independent and can hold
    /// different text.
    /// </summary>
    public string MachineIdCopied { get; init; } = string.Empty;
    public string ServiceInstalled { get; init; } = string.Empty;
    public string ServiceRemoved { get; init; } = string.Empty;
    public string ListsUpdated { get; init; } = string.Empty;
    public string ZapretAlreadyUpToDate { get; init; } = string.Empty;
    public string ZapretSynced { get; init; } = string.Empty;
    public string ListsUpdateError { get; init; } = string.Empty;
    public string NoStrategyForService { get; init; } = string.Empty;
    public string OnboardingRestarted { get; init; } = string.Empty;
    public string RerunOnboarding { get; init; } = string.Empty;
    public string RerunOnboardingHint { get; init; } = string.Empty;
    public string ScheduleSaved { get; init; } = string.Empty;
    public string AdaptiveStrategySaved { get; init; } = string.Empty;
    public string SupportBundlePath { get; init; } = string.Empty;
    public string LogsFolderOpened { get; init; } = string.Empty;
    /// <summary>
    /// Five legacy-service outcomes (None, Removed, Partial, AdminRequired, StatusFound) are stored
    /// as separate messages, with no value here linking them to a result code.
    /// </summary>
    public string LegacyServicesNone { get; init; } = string.Empty;
    public string LegacyServicesRemoved { get; init; } = string.Empty;
    public string LegacyServicesPartial { get; init; } = string.Empty;
    public string LegacyServicesAdminRequired { get; init; } = string.Empty;
    public string LegacyServicesStatusFound { get; init; } = string.Empty;
    /// <summary>
    /// The uninstall confirmation is a Title/Message pair followed by two outcome messages, all
    /// independent strings.
    /// </summary>
    public string UninstallAppConfirmTitle { get; init; } = string.Empty;
    public string UninstallAppConfirmMessage { get; init; } = string.Empty;
    public string UninstallAppNotFound { get; init; } = string.Empty;
    public string UninstallAppStarting { get; init; } = string.Empty;
    /// <summary>
    /// Nine ActivateWindows strings cover the confirmation pair and the stages and outcomes of that
    /// action. Each is set on its own, so a missing one shows as empty text.
    /// </summary>
    public string ActivateWindowsConfirmTitle { get; init; } = string.Empty;
    public string ActivateWindowsConfirmMessage { get; init; } = string.Empty;
    public string ActivateWindowsStarted { get; init; } = string.Empty;
    public string ActivateWindowsFailed { get; init; } = string.Empty;
    public string ActivateWindowsStarting { get; init; } = string.Empty;
    public string ActivateWindowsSuccess { get; init; } = string.Empty;
    public string ActivateWindowsAlready { get; init; } = string.Empty;
    public string ActivateWindowsChecking { get; init; } = string.Empty;
    public string ActivateWindowsScriptMissing { get; init; } = string.Empty;
}

/// <summary>
/// Text for the onboarding window: four step titles, their descriptions, an auto-start label and
/// navigation buttons.
/// </summary>
public sealed class OnboardingStrings
{
    public string WindowTitle { get; init; } = string.Empty;
    /// <summary>
    /// The step titles are Welcome, Strategy, Provider and Finish. ProviderDescription is declared
    /// before StrategyDescription, but declaration order implies nothing about step order.
    /// </summary>
    public string WelcomeTitle { get; init; } = string.Empty;
    public string StrategyTitle { get; init; } = string.Empty;
    public string ProviderTitle { get; init; } = string.Empty;
    public string FinishTitle { get; init; } = string.Empty;
    public string WelcomeDescription { get; init; } = string.Empty;
    public string ProviderDescription { get; init; } = string.Empty;
    public string StrategyDescription { get; init; } = string.Empty;
    public string StrategyResolved { get; init; } = string.Empty;
    public string FinishDescription { get; init; } = string.Empty;
    public string AutoStartLabel { get; init; } = string.Empty;
    /// <summary>
    /// Back, Next and Finish here are independent of the same names in TourStrings, so the
    /// onboarding window and the tour can word their buttons differently.
    /// </summary>
    public string Back { get; init; } = string.Empty;
    public string Next { get; init; } = string.Empty;
    public string Finish { get; init; } = string.Empty;
}

/// <summary>
/// Text for the guided tour: navigation buttons, a progress string, one Title/Description pair per
/// step and rerun messages.
/// </summary>
public sealed class TourStrings
{
    public string Skip { get; init; } = string.Empty;
    public string Back { get; init; } = string.Empty;
    public string Next { get; init; } = string.Empty;
    public string Finish { get; init; } = string.Empty;
    /// <summary>
    /// ProgressFormat is held verbatim; the step count is not stored here, so any numbers shown
    /// with it come from the caller.
    /// </summary>
    public string ProgressFormat { get; init; } = string.Empty;
    /// <summary>
    /// There are nine step pairs, Welcome through Finish. Steps are fixed properties rather than a
    /// list, so adding or removing a tour step means changing this class.
    /// </summary>
    public string StepWelcomeTitle { get; init; } = string.Empty;
    public string StepWelcomeDescription { get; init; } = string.Empty;
    public string StepHomeTitle { get; init; } = string.Empty;
    public string StepHomeDescription { get; init; } = string.Empty;
    public string StepBypassTitle { get; init; } = string.Empty;
    public string StepBypassDescription { get; init; } = string.Empty;
    public string StepAutoPickTitle { get; init; } = string.Empty;
    public string StepAutoPickDescription { get; init; } = string.Empty;
    public string StepTelegramTitle { get; init; } = string.Empty;
    public string StepTelegramDescription { get; init; } = string.Empty;
    public string StepDiagnosticsTitle { get; init; } = string.Empty;
    public string StepDiagnosticsDescription { get; init; } = string.Empty;
    public string StepLogsTitle { get; init; } = string.Empty;
    public string StepLogsDescription { get; init; } = string.Empty;
    public string StepSettingsTitle { get; init; } = string.Empty;
    public string StepSettingsDescription { get; init; } = string.Empty;
    public string StepFinishTitle { get; init; } = string.Empty;
    public string StepFinishDescription { get; init; } = string.Empty;
    /// <summary>
    /// RerunTour and RerunTourHint are separate from RerunOnboarding and RerunOnboardingHint in
    /// SettingsMessagesStrings, even though both describe a rerun action.
    /// </summary>
    public string RerunTour { get; init; } = string.Empty;
    public string RerunTourHint { get; init; } = string.Empty;
    public string TourRestarted { get; init; } = string.Empty;
}

/// <summary>
/// Text for the activation window: machine-id display, code entry, referral code, copy and activate
/// buttons, license refresh and bot link messages.
/// </summary>
public sealed class ActivationStrings
{
    public string WindowTitle { get; init; } = string.Empty;
    public string Header { get; init; } = string.Empty;
    /// <summary>
    /// MachineIdTitle and MachineIdHint are captions only; no machine identifier is stored in this
    /// class.
    /// </summary>
    public string MachineIdTitle { get; init; } = string.Empty;
    public string MachineIdHint { get; init; } = string.Empty;
    public string CodeTitle { get; init; } = string.Empty;
    public string ReferralCodeTitle { get; init; } = string.Empty;
    public string ReferralCodeHint { get; init; } = string.Empty;
    public string CopyButton { get; init; } = string.Empty;
    public string ActivateButton { get; init; } = string.Empty;
    public string MachineIdCopied { get; init; } = string.Empty;
    public string RefreshLicenseButton { get; init; } = string.Empty;
    /// <summary>
    /// OpenTelegramBotButton and TelegramBotOpened are a button and its confirmation, each
    /// defaulting to empty if not supplied.
    /// </summary>
    public string OpenTelegramBotButton { get; init; } = string.Empty;
    public string TelegramBotOpened { get; init; } = string.Empty;
}
