/*
 * Exposes every piece of user-facing text as a static read-only property that forwards to the
 * strings object currently held by LocalizationServiceHolder. The properties are grouped into
 * nested static classes, and each class reads the sub-object of LocalizedStrings that has the same
 * name. Nothing is cached, because every read goes through S, so after the holder's strings are
 * replaced the next read returns the new language. AppCopy declares no change notification, so a
 * caller that copied or bound a value must read it again to show the new text. Three helpers turn
 * identifiers into text: GetTagLabel maps a strategy tag to its label, GetPageCopy maps a section
 * id to a title and subtitle pair, and GetNavTitle maps a section id to its navigation label.
 */
using Detour.Core.Zapret;

namespace Detour.Core.Localization;

/// <summary>
/// Centralized UI copy, read from the currently loaded localized strings.
/// </summary>
public static class AppCopy
{
    /// <summary>
    /// Expression-bodied, so it reads LocalizationServiceHolder.Strings again on every access
    /// instead of capturing it once; a static field set here would freeze whatever language was
    /// loaded when AppCopy was first touched. S is private to AppCopy, but nested types can see the
    /// private members of the type that encloses them, which is why every nested class below can
    /// write S.X unqualified. A chain such as Nav.Home is therefore resolved holder, then
    /// sub-object, then string, at the moment of each read.
    /// </summary>
    private static LocalizedStrings S => LocalizationServiceHolder.Strings;

    /// <summary>
    /// This is the only text that sits directly on AppCopy rather than in a nested group. It reads
    /// the top-level Tagline member of the strings object, not a member of any sub-object.
    /// </summary>
    public static string Tagline => S.Tagline;

    /// <summary>
    /// Navigation text, read from the Nav sub-object. Several members share their names with
    /// sibling classes of AppCopy: Home, Bypass, Telegram, Logs, Diagnostics, AutoPick and
    /// SpeedTest. GetNavTitle reaches them as Nav.Home and so on, and the Nav qualifier makes each
    /// name resolve to this string property instead of to the nested class of the same name.
    /// </summary>
    public static class Nav
    {
        public static string Home => S.Nav.Home;
        public static string Bypass => S.Nav.Bypass;
        public static string Telegram => S.Nav.Telegram;
        public static string Logs => S.Nav.Logs;
        public static string Diagnostics => S.Nav.Diagnostics;
        public static string Developer => S.Nav.Developer;
        public static string Settings => S.Nav.Settings;
        public static string AutoPick => S.Nav.AutoPick;
        public static string SpeedTest => S.Nav.SpeedTest;
        public static string ComingSoon => S.Nav.ComingSoon;
        public static string GroupOverview => S.Nav.GroupOverview;
        public static string GroupTools => S.Nav.GroupTools;
        public static string GroupSystem => S.Nav.GroupSystem;
        public static string BrandSub => S.Nav.BrandSub;
        /// <summary>
        /// Nav has its own online/offline pair, separate from the Status group and from
        /// Telegram.StatusActive and Telegram.StatusIdle. Each reads a different member, so
        /// changing the wording in one group leaves the others as they were.
        /// </summary>
        public static string StatusOnline => S.Nav.StatusOnline;
        public static string StatusOffline => S.Nav.StatusOffline;
    }

    /// <summary>
    /// Title and subtitle pairs for each page, read from the Pages sub-object. GetPageCopy at the
    /// end of AppCopy returns these as pairs in one tuple, so a page added there needs both its
    /// Title and its Subtitle member here.
    /// </summary>
    public static class Pages
    {
        public static string HomeTitle => S.Pages.HomeTitle;
        public static string HomeSubtitle => S.Pages.HomeSubtitle;
        public static string BypassTitle => S.Pages.BypassTitle;
        public static string BypassSubtitle => S.Pages.BypassSubtitle;
        public static string TelegramTitle => S.Pages.TelegramTitle;
        public static string TelegramSubtitle => S.Pages.TelegramSubtitle;
        public static string LogsTitle => S.Pages.LogsTitle;
        public static string LogsSubtitle => S.Pages.LogsSubtitle;
        public static string DiagnosticsTitle => S.Pages.DiagnosticsTitle;
        public static string DiagnosticsSubtitle => S.Pages.DiagnosticsSubtitle;
        public static string DeveloperTitle => S.Pages.DeveloperTitle;
        public static string DeveloperSubtitle => S.Pages.DeveloperSubtitle;
        public static string SettingsTitle => S.Pages.SettingsTitle;
        public static string SettingsSubtitle => S.Pages.SettingsSubtitle;
        public static string AutoPickTitle => S.Pages.AutoPickTitle;
        public static string AutoPickSubtitle => S.Pages.AutoPickSubtitle;
        public static string SpeedTestTitle => S.Pages.SpeedTestTitle;
        public static string SpeedTestSubtitle => S.Pages.SpeedTestSubtitle;
        /// <summary>
        /// Distinct from Home.StabilityTitle, which reads the Home sub-object instead. GetPageCopy
        /// returns this one, with StabilitySubtitle, for the "stability" section id.
        /// </summary>
        public static string StabilityTitle => S.Pages.StabilityTitle;
        public static string StabilitySubtitle => S.Pages.StabilitySubtitle;
    }

    /// <summary>
    /// Text for the home screen, read from the Home sub-object. It mixes static labels, card titles
    /// and descriptions, button captions and status messages in one group.
    /// </summary>
    public static class Home
    {
        public static string Description => S.Home.Description;

        /// <summary>
        /// Description and DescriptionLead are separate keys from the numbered points, and nothing
        /// here joins the points into either of them. The list has exactly four points, so a fifth
        /// needs a new member both here and on the Home sub-object of LocalizedStrings, or the
        /// S.Home access will not compile.
        /// </summary>
        public static string DescriptionLead => S.Home.DescriptionLead;

        public static string DescriptionPoint1 => S.Home.DescriptionPoint1;
        public static string DescriptionPoint2 => S.Home.DescriptionPoint2;
        public static string DescriptionPoint3 => S.Home.DescriptionPoint3;
        public static string DescriptionPoint4 => S.Home.DescriptionPoint4;

        public static string ServiceDiscord => S.Home.ServiceDiscord;
        public static string ServiceYoutube => S.Home.ServiceYoutube;
        public static string ServiceTelegram => S.Home.ServiceTelegram;

        public static string ConnectivityTitle => S.Home.ConnectivityTitle;
        /// <summary>
        /// The Stability entries cover the stability view: labels, column headers, the ping texts
        /// and six status words from Excellent to VerySlow. Which status word applies is decided by
        /// the caller; these properties only return text.
        /// </summary>
        public static string StabilityTitle => S.Home.StabilityTitle;
        public static string StabilityHint => S.Home.StabilityHint;
        public static string StabilityBack => S.Home.StabilityBack;
        public static string StabilityChartTitle => S.Home.StabilityChartTitle;
        public static string StabilityHistoryTitle => S.Home.StabilityHistoryTitle;
        public static string StabilityEmpty => S.Home.StabilityEmpty;
        public static string StabilityAverageLabel => S.Home.StabilityAverageLabel;
        public static string StabilityAveragePingLabel => S.Home.StabilityAveragePingLabel;
        public static string StabilityTotalChecksLabel => S.Home.StabilityTotalChecksLabel;
        public static string StabilityLastCheckLabel => S.Home.StabilityLastCheckLabel;
        public static string StabilityPingColumn => S.Home.StabilityPingColumn;
        public static string StabilityPingValue => S.Home.StabilityPingValue;
        public static string StabilityPingUnavailable => S.Home.StabilityPingUnavailable;
        public static string StabilityDiscordPing => S.Home.StabilityDiscordPing;
        public static string StabilityYoutubePing => S.Home.StabilityYoutubePing;
        public static string StabilityStatusExcellent => S.Home.StabilityStatusExcellent;
        public static string StabilityStatusPartial => S.Home.StabilityStatusPartial;
        public static string StabilityStatusPoor => S.Home.StabilityStatusPoor;
        public static string StabilityStatusOff => S.Home.StabilityStatusOff;
        public static string StabilityStatusSlow => S.Home.StabilityStatusSlow;
        public static string StabilityStatusVerySlow => S.Home.StabilityStatusVerySlow;

        /// <summary>
        /// The SmartSetup entries here are the home card's title and hint. SmartSetupInProgress and
        /// SmartSetupCancelled further down are separate keys in the same group. Tray.SmartSetup
        /// and Tray.SmartSetupStarted are separate keys again, so the tray menu can word the same
        /// action differently.
        /// </summary>
        public static string StrategiesTitle => S.Home.StrategiesTitle;
        public static string StrategiesHint => S.Home.StrategiesHint;
        public static string SmartSetupTitle => S.Home.SmartSetupTitle;
        public static string SmartSetupHint => S.Home.SmartSetupHint;
        public static string QuickAccessTitle => S.Home.QuickAccessTitle;
        public static string BypassCardTitle => S.Home.BypassCardTitle;
        public static string BypassCardDescription => S.Home.BypassCardDescription;
        public static string TelegramCardTitle => S.Home.TelegramCardTitle;
        public static string TelegramCardDescription => S.Home.TelegramCardDescription;
        public static string DiagnosticsCardTitle => S.Home.DiagnosticsCardTitle;
        public static string DiagnosticsCardDescription => S.Home.DiagnosticsCardDescription;
        public static string SettingsCardTitle => S.Home.SettingsCardTitle;
        public static string SettingsCardDescription => S.Home.SettingsCardDescription;
        public static string LogsCardTitle => S.Home.LogsCardTitle;
        public static string LogsCardDescription => S.Home.LogsCardDescription;

        /// <summary>
        /// Captions and messages for the home screen's own controls. Cancel and Refresh here read
        /// Home members, not Bypass.Cancel or Bypass.Refresh, so the same word on two screens can
        /// carry two different translations.
        /// </summary>
        public static string ConnectivityBypass => S.Home.ConnectivityBypass;
        public static string QuickStart => S.Home.QuickStart;
        public static string QuickStop => S.Home.QuickStop;
        public static string Refresh => S.Home.Refresh;
        public static string Configure => S.Home.Configure;
        public static string Cancel => S.Home.Cancel;
        public static string CheckingStatus => S.Home.CheckingStatus;
        public static string StrategyUnavailable => S.Home.StrategyUnavailable;
        public static string StrategySelected => S.Home.StrategySelected;
        public static string NoStrategiesForStart => S.Home.NoStrategiesForStart;
        public static string BypassStartedNamed => S.Home.BypassStartedNamed;
        public static string BypassStoppedMessage => S.Home.BypassStoppedMessage;
        public static string SmartSetupInProgress => S.Home.SmartSetupInProgress;
        public static string SmartSetupCancelled => S.Home.SmartSetupCancelled;

        public static string EventHistoryTitle => S.Home.EventHistoryTitle;
        public static string EventHistoryEmpty => S.Home.EventHistoryEmpty;

        public static string TelegramOnlyLabel => S.Home.TelegramOnlyLabel;
        public static string TelegramOnlyHint => S.Home.TelegramOnlyHint;
        public static string TelegramOnlyStarted => S.Home.TelegramOnlyStarted;
    }

    /// <summary>
    /// Text for the bypass page, read from the Bypass sub-object. It covers the strategy picker,
    /// provider and scenario controls, test and auto-pick messages, the comparison table, log
    /// actions, run-state messages and tag labels. The Tag members are what GetTagLabel below
    /// returns.
    /// </summary>
    public static class Bypass
    {
        public static string StrategyLabel => S.Bypass.StrategyLabel;
        public static string StrategySearchPlaceholder => S.Bypass.StrategySearchPlaceholder;
        /// <summary>
        /// Provider and Scenario entries have the same shape, with five keys each: a label, a hint,
        /// an apply caption, an applied message and a not-found message.
        /// </summary>
        public static string ProviderLabel => S.Bypass.ProviderLabel;
        public static string ProviderHint => S.Bypass.ProviderHint;
        public static string ApplyProvider => S.Bypass.ApplyProvider;
        public static string ProviderApplied => S.Bypass.ProviderApplied;
        public static string ProviderNotFound => S.Bypass.ProviderNotFound;

        public static string ScenarioLabel => S.Bypass.ScenarioLabel;
        public static string ScenarioHint => S.Bypass.ScenarioHint;
        public static string ApplyScenario => S.Bypass.ApplyScenario;
        public static string ScenarioApplied => S.Bypass.ScenarioApplied;
        public static string ScenarioNotFound => S.Bypass.ScenarioNotFound;

        public static string Refresh => S.Bypass.Refresh;
        public static string Start => S.Bypass.Start;
        public static string Stop => S.Bypass.Stop;
        public static string AutoPick => S.Bypass.AutoPick;
        public static string TestStrategy => S.Bypass.TestStrategy;
        public static string TestProgress => S.Bypass.TestProgress;
        public static string TestCompleted => S.Bypass.TestCompleted;
        public static string TestFailed => S.Bypass.TestFailed;

        /// <summary>
        /// The three Tab entries label the page's tabs. The Comparison entries give a title, a hint
        /// and five column headers: strategy, HTTP, ping, score and when.
        /// </summary>
        public static string TabControl => S.Bypass.TabControl;
        public static string TabStrategies => S.Bypass.TabStrategies;
        public static string TabComparison => S.Bypass.TabComparison;
        public static string ComparisonTitle => S.Bypass.ComparisonTitle;
        public static string ComparisonHint => S.Bypass.ComparisonHint;
        public static string ComparisonColStrategy => S.Bypass.ComparisonColStrategy;
        public static string ComparisonColHttp => S.Bypass.ComparisonColHttp;
        public static string ComparisonColPing => S.Bypass.ComparisonColPing;
        public static string ComparisonColScore => S.Bypass.ComparisonColScore;
        public static string ComparisonColWhen => S.Bypass.ComparisonColWhen;

        public static string Cancel => S.Bypass.Cancel;
        public static string Clear => S.Bypass.Clear;
        public static string Copy => S.Bypass.Copy;
        public static string Export => S.Bypass.Export;
        public static string SetFavorite => S.Bypass.SetFavorite;

        /// <summary>
        /// Returned unformatted. No member of AppCopy calls string.Format or joins strings, so if
        /// the stored text carries placeholders, the caller supplies the values. The same holds for
        /// every other Format-suffixed entry in this class.
        /// </summary>
        public static string ServiceFormat => S.Bypass.ServiceFormat;
        public static string LogEmptyHint => S.Bypass.LogEmptyHint;
        public static string LogTitle => S.Bypass.LogTitle;
        public static string LogEmpty => S.Bypass.LogEmpty;
        public static string LogCopied => S.Bypass.LogCopied;
        public static string LogSaved => S.Bypass.LogSaved;
        public static string ExportDialogTitle => S.Bypass.ExportDialogTitle;
        public static string FavoriteSaved => S.Bypass.FavoriteSaved;
        /// <summary>
        /// These run-state messages for the bypass page are separate keys from
        /// Home.BypassStartedNamed, Home.BypassStoppedMessage, Tray.BypassStarted and
        /// Tray.BypassStopped. Starting or stopping bypass from different places can therefore show
        /// different wording.
        /// </summary>
        public static string Started => S.Bypass.Started;
        public static string StrategySwitched => S.Bypass.StrategySwitched;
        public static string Restarting => S.Bypass.Restarting;
        public static string Restarted => S.Bypass.Restarted;
        public static string CrashUnexpected => S.Bypass.CrashUnexpected;
        public static string AutoRestartFailed => S.Bypass.AutoRestartFailed;
        public static string SelectStrategy => S.Bypass.SelectStrategy;
        public static string ComponentsMissing => S.Bypass.ComponentsMissing;
        public static string AutoPickFailed => S.Bypass.AutoPickFailed;
        public static string AutoPickCancelled => S.Bypass.AutoPickCancelled;
        public static string AutoPickProgress => S.Bypass.AutoPickProgress;
        public static string PickedStrategy => S.Bypass.PickedStrategy;

        public static string QuickPickLabel => S.Bypass.QuickPickLabel;
        public static string StrategyTagsLabel => S.Bypass.StrategyTagsLabel;
        /// <summary>
        /// TagAll is also the fallback of GetTagLabel, so it is shown for any tag string that
        /// matches none of the seven known constants.
        /// </summary>
        public static string TagAll => S.Bypass.TagAll;
        public static string TagDiscord => S.Bypass.TagDiscord;
        public static string TagYoutube => S.Bypass.TagYoutube;
        public static string TagGaming => S.Bypass.TagGaming;
        public static string TagAlt => S.Bypass.TagAlt;
        public static string TagMgts => S.Bypass.TagMgts;
        public static string TagGeneral => S.Bypass.TagGeneral;
        public static string TagVoice => S.Bypass.TagVoice;

        /// <summary>
        /// Maps a strategy tag to its localized label by matching the string against
        /// StrategyTagHelper's tag names. Case patterns in a switch must be constants, so those
        /// names are compile-time constants, and the match is exact and case-sensitive. A null tag,
        /// an empty tag or an unknown tag all reach the discard arm and get TagAll. For example,
        /// passing StrategyTagHelper.Voice returns TagVoice, which reads S.Bypass.TagVoice at that
        /// moment. A copy of a constant that differs only in letter case does not match that
        /// constant.
        /// </summary>
        public static string GetTagLabel(string tag) => tag switch
        {
            StrategyTagHelper.Discord => TagDiscord,
            StrategyTagHelper.Youtube => TagYoutube,
            StrategyTagHelper.Gaming => TagGaming,
            StrategyTagHelper.Alt => TagAlt,
            StrategyTagHelper.Mgts => TagMgts,
            StrategyTagHelper.General => TagGeneral,
            StrategyTagHelper.Voice => TagVoice,
            _ => TagAll
        };
    }

    /// <summary>
    /// Text for the log view, read from the Logs sub-object. Its Copy, Clear, Export and
    /// ExportDialogTitle are separate keys from the same-named entries in Bypass and from the
    /// Telegram log captions, so each screen's buttons follow their own translations.
    /// </summary>
    public static class Logs
    {
        public static string SourceLabel => S.Logs.SourceLabel;
        public static string BypassSource => S.Logs.BypassSource;
        public static string TelegramSource => S.Logs.TelegramSource;
        public static string EmptyHint => S.Logs.EmptyHint;
        public static string Empty => S.Logs.Empty;
        public static string Copied => S.Logs.Copied;
        public static string Saved => S.Logs.Saved;
        public static string ExportDialogTitle => S.Logs.ExportDialogTitle;
        public static string Clear => S.Logs.Clear;
        public static string Copy => S.Logs.Copy;
        public static string Export => S.Logs.Export;
    }

    /// <summary>
    /// Text for the Telegram page, read from the Telegram sub-object. It holds start and stop
    /// controls, the connection form's field captions, run-state text and an advanced block. Its
    /// StatusActive and StatusIdle are different keys from DeveloperPanel.StatusActive and from
    /// Tray's tooltip entries.
    /// </summary>
    public static class Telegram
    {
        public static string Start => S.Telegram.Start;
        public static string Stop => S.Telegram.Stop;
        public static string Refresh => S.Telegram.Refresh;
        public static string CopyLink => S.Telegram.CopyLink;
        public static string OpenInTelegram => S.Telegram.OpenInTelegram;
        public static string Clear => S.Telegram.Clear;
        public static string CopyLog => S.Telegram.CopyLog;
        public static string LogTitle => S.Telegram.LogTitle;
        public static string LogEmptyHint => S.Telegram.LogEmptyHint;

        public static string ConnectionTitle => S.Telegram.ConnectionTitle;
        public static string ConnectionHint => S.Telegram.ConnectionHint;
        /// <summary>
        /// These are field captions only. The server, port and secret values themselves never pass
        /// through this class, since every member here returns a string read from S.
        /// </summary>
        public static string ServerLabel => S.Telegram.ServerLabel;
        public static string PortLabel => S.Telegram.PortLabel;
        public static string SecretLabel => S.Telegram.SecretLabel;
        public static string AutoStartLabel => S.Telegram.AutoStartLabel;
        public static string CfFallbackLabel => S.Telegram.CfFallbackLabel;
        public static string Started => S.Telegram.Started;
        public static string Stopped => S.Telegram.Stopped;
        public static string LinkCopied => S.Telegram.LinkCopied;
        public static string LogCopied => S.Telegram.LogCopied;
        public static string LogEmpty => S.Telegram.LogEmpty;
        public static string Running => S.Telegram.Running;
        public static string NotRunning => S.Telegram.NotRunning;
        public static string StatusActive => S.Telegram.StatusActive;
        public static string StatusIdle => S.Telegram.StatusIdle;

        /// <summary>
        /// The advanced options each come with a matching Hint member, and AdvancedSaved sits
        /// beside SaveAdvanced. The pairing is by name only, because nothing here links one member
        /// to another.
        /// </summary>
        public static string AdvancedTitle => S.Telegram.AdvancedTitle;
        public static string DcIpsLabel => S.Telegram.DcIpsLabel;
        public static string DcIpsHint => S.Telegram.DcIpsHint;
        public static string FakeTlsLabel => S.Telegram.FakeTlsLabel;
        public static string FakeTlsHint => S.Telegram.FakeTlsHint;
        public static string AdvancedSaved => S.Telegram.AdvancedSaved;
        public static string SaveAdvanced => S.Telegram.SaveAdvanced;
    }

    /// <summary>
    /// Messages around the diagnostics run and its report, read from the Diagnostics sub-object.
    /// The captions for the same page's controls are in DiagnosticsUi, which reads a different
    /// sub-object, so rewording that page may mean editing both groups.
    /// </summary>
    public static class Diagnostics
    {
        public static string RunProgress => S.Diagnostics.RunProgress;
        public static string RunFirst => S.Diagnostics.RunFirst;
        public static string ReportCopied => S.Diagnostics.ReportCopied;
        public static string ReportSaved => S.Diagnostics.ReportSaved;
        public static string ExportDialogTitle => S.Diagnostics.ExportDialogTitle;
        public static string BundleCreating => S.Diagnostics.BundleCreating;
        public static string BundleSaved => S.Diagnostics.BundleSaved;
        public static string Cancelled => S.Diagnostics.Cancelled;
        public static string Completed => S.Diagnostics.Completed;
        public static string BypassRunning => S.Diagnostics.BypassRunning;
        public static string BypassStopped => S.Diagnostics.BypassStopped;
        public static string BfeStopped => S.Diagnostics.BfeStopped;
        public static string TcpTimestampsOff => S.Diagnostics.TcpTimestampsOff;
        /// <summary>
        /// Like every member here, these are read at call time. Text a caller has already written
        /// out keeps whatever language was loaded when it was built, and switching language later
        /// does not change it.
        /// </summary>
        public static string ReportHeader => S.Diagnostics.ReportHeader;
        public static string ReportDate => S.Diagnostics.ReportDate;
    }

    /// <summary>
    /// Confirmations, statuses and prompts produced by settings actions, read from the
    /// SettingsMessages sub-object. The captions of the controls that trigger them live in
    /// SettingsUi. The confirm dialogs come as Title and Message pairs, as in
    /// UninstallAppConfirmTitle with UninstallAppConfirmMessage and ActivateWindowsConfirmTitle
    /// with ActivateWindowsConfirmMessage.
    /// </summary>
    public static class SettingsMessages
    {
        public static string ServiceInstalledRunning => S.SettingsMessages.ServiceInstalledRunning;
        public static string ServiceInstalledStopped => S.SettingsMessages.ServiceInstalledStopped;
        public static string ServiceNotInstalled => S.SettingsMessages.ServiceNotInstalled;
        public static string UnknownStrategy => S.SettingsMessages.UnknownStrategy;
        public static string ThemeUpdated => S.SettingsMessages.ThemeUpdated;
        public static string LanguageUpdated => S.SettingsMessages.LanguageUpdated;
        public static string IpSetSaved => S.SettingsMessages.IpSetSaved;
        public static string GameFilterSaved => S.SettingsMessages.GameFilterSaved;
        public static string BypassExcludeDomainsSaved => S.SettingsMessages.BypassExcludeDomainsSaved;
        public static string MachineIdCopied => S.SettingsMessages.MachineIdCopied;
        public static string ServiceInstalled => S.SettingsMessages.ServiceInstalled;
        public static string ServiceRemoved => S.SettingsMessages.ServiceRemoved;
        public static string ListsUpdated => S.SettingsMessages.ListsUpdated;
        public static string ZapretAlreadyUpToDate => S.SettingsMessages.ZapretAlreadyUpToDate;
        public static string ZapretSynced => S.SettingsMessages.ZapretSynced;
        public static string ListsUpdateError => S.SettingsMessages.ListsUpdateError;
        public static string NoStrategyForService => S.SettingsMessages.NoStrategyForService;
        public static string OnboardingRestarted => S.SettingsMessages.OnboardingRestarted;
        /// <summary>
        /// The onboarding rerun entries live here, while the matching tour entries, RerunTour,
        /// RerunTourHint and TourRestarted, live in Tour. Changing rerun wording means looking in
        /// both groups.
        /// </summary>
        public static string RerunOnboarding => S.SettingsMessages.RerunOnboarding;
        public static string RerunOnboardingHint => S.SettingsMessages.RerunOnboardingHint;
        public static string ScheduleSaved => S.SettingsMessages.ScheduleSaved;
        public static string AdaptiveStrategySaved => S.SettingsMessages.AdaptiveStrategySaved;
        public static string SupportBundlePath => S.SettingsMessages.SupportBundlePath;
        public static string LogsFolderOpened => S.SettingsMessages.LogsFolderOpened;

        /// <summary>
        /// The LegacyServices entries are separate outcome texts plus a found status. Which one to
        /// show depends on the caller's own result, not on anything in this class.
        /// </summary>
        public static string LegacyServicesNone => S.SettingsMessages.LegacyServicesNone;
        public static string LegacyServicesRemoved => S.SettingsMessages.LegacyServicesRemoved;
        public static string LegacyServicesPartial => S.SettingsMessages.LegacyServicesPartial;
        public static string LegacyServicesAdminRequired => S.SettingsMessages.LegacyServicesAdminRequired;
        public static string LegacyServicesStatusFound => S.SettingsMessages.LegacyServicesStatusFound;
        public static string UninstallAppConfirmTitle => S.SettingsMessages.UninstallAppConfirmTitle;
        public static string UninstallAppConfirmMessage => S.SettingsMessages.UninstallAppConfirmMessage;
        public static string UninstallAppNotFound => S.SettingsMessages.UninstallAppNotFound;
        public static string UninstallAppStarting => S.SettingsMessages.UninstallAppStarting;
        public static string ActivateWindowsConfirmTitle => S.SettingsMessages.ActivateWindowsConfirmTitle;
        public static string ActivateWindowsConfirmMessage => S.SettingsMessages.ActivateWindowsConfirmMessage;
        public static string ActivateWindowsStarted => S.SettingsMessages.ActivateWindowsStarted;
        public static string ActivateWindowsFailed => S.SettingsMessages.ActivateWindowsFailed;
        public static string ActivateWindowsStarting => S.SettingsMessages.ActivateWindowsStarting;
        public static string ActivateWindowsSuccess => S.SettingsMessages.ActivateWindowsSuccess;
        public static string ActivateWindowsAlready => S.SettingsMessages.ActivateWindowsAlready;
        public static string ActivateWindowsChecking => S.SettingsMessages.ActivateWindowsChecking;
        public static string ActivateWindowsScriptMissing => S.SettingsMessages.ActivateWindowsScriptMissing;
    }

    /// <summary>
    /// Text for the first-run setup window, read from the Onboarding sub-object. The Welcome,
    /// Provider, Strategy and Finish steps each have a Title and a Description member. Back, Next
    /// and Finish here are distinct keys from the Tour buttons with the same names.
    /// </summary>
    public static class Onboarding
    {
        public static string WindowTitle => S.Onboarding.WindowTitle;
        public static string WelcomeTitle => S.Onboarding.WelcomeTitle;
        public static string StrategyTitle => S.Onboarding.StrategyTitle;
        public static string ProviderTitle => S.Onboarding.ProviderTitle;
        public static string FinishTitle => S.Onboarding.FinishTitle;
        public static string WelcomeDescription => S.Onboarding.WelcomeDescription;
        public static string ProviderDescription => S.Onboarding.ProviderDescription;
        public static string StrategyDescription => S.Onboarding.StrategyDescription;
        public static string StrategyResolved => S.Onboarding.StrategyResolved;
        public static string FinishDescription => S.Onboarding.FinishDescription;
        public static string AutoStartLabel => S.Onboarding.AutoStartLabel;
        public static string Back => S.Onboarding.Back;
        public static string Next => S.Onboarding.Next;
        public static string Finish => S.Onboarding.Finish;
    }

    /// <summary>
    /// Text for the guided tour, read from the Tour sub-object. The steps are fixed properties,
    /// nine Title and Description pairs from Welcome to Finish, and nothing enumerates them by
    /// index. A new step therefore needs a new pair here and on the Tour sub-object.
    /// </summary>
    public static class Tour
    {
        public static string Skip => S.Tour.Skip;
        public static string Back => S.Tour.Back;
        public static string Next => S.Tour.Next;
        public static string Finish => S.Tour.Finish;
        public static string ProgressFormat => S.Tour.ProgressFormat;
        public static string StepWelcomeTitle => S.Tour.StepWelcomeTitle;
        public static string StepWelcomeDescription => S.Tour.StepWelcomeDescription;
        public static string StepHomeTitle => S.Tour.StepHomeTitle;
        public static string StepHomeDescription => S.Tour.StepHomeDescription;
        public static string StepBypassTitle => S.Tour.StepBypassTitle;
        public static string StepBypassDescription => S.Tour.StepBypassDescription;
        public static string StepAutoPickTitle => S.Tour.StepAutoPickTitle;
        public static string StepAutoPickDescription => S.Tour.StepAutoPickDescription;
        public static string StepTelegramTitle => S.Tour.StepTelegramTitle;
        public static string StepTelegramDescription => S.Tour.StepTelegramDescription;
        public static string StepDiagnosticsTitle => S.Tour.StepDiagnosticsTitle;
        public static string StepDiagnosticsDescription => S.Tour.StepDiagnosticsDescription;
        public static string StepLogsTitle => S.Tour.StepLogsTitle;
        public static string StepLogsDescription => S.Tour.StepLogsDescription;
        public static string StepSettingsTitle => S.Tour.StepSettingsTitle;
        public static string StepSettingsDescription => S.Tour.StepSettingsDescription;
        public static string StepFinishTitle => S.Tour.StepFinishTitle;
        public static string StepFinishDescription => S.Tour.StepFinishDescription;
        public static string RerunTour => S.Tour.RerunTour;
        public static string RerunTourHint => S.Tour.RerunTourHint;
        public static string TourRestarted => S.Tour.TourRestarted;
    }

    /// <summary>
    /// Text for the activation window, read from the Activation sub-object. It holds captions for
    /// the machine id, code and referral code fields and the buttons around them. MachineIdCopied
    /// here and SettingsMessages.MachineIdCopied are two different keys.
    /// </summary>
    public static class Activation
    {
        public static string WindowTitle => S.Activation.WindowTitle;
        public static string Header => S.Activation.Header;
        public static string MachineIdTitle => S.Activation.MachineIdTitle;
        public static string MachineIdHint => S.Activation.MachineIdHint;
        public static string CodeTitle => S.Activation.CodeTitle;
        public static string ReferralCodeTitle => S.Activation.ReferralCodeTitle;
        public static string ReferralCodeHint => S.Activation.ReferralCodeHint;
        public static string CopyButton => S.Activation.CopyButton;
        public static string ActivateButton => S.Activation.ActivateButton;
        public static string RefreshLicenseButton => S.Activation.RefreshLicenseButton;
        public static string MachineIdCopied => S.Activation.MachineIdCopied;
        public static string OpenTelegramBotButton => S.Activation.OpenTelegramBotButton;
        public static string TelegramBotOpened => S.Activation.TelegramBotOpened;
    }

    /// <summary>
    /// Captions, hints and section headings for the settings screen, read from the SettingsUi
    /// sub-object. Many options come as a label and a matching Hint member. The Section entries
    /// head groups of controls and read their own keys, separate from short labels such as Startup
    /// and About.
    /// </summary>
    public static class SettingsUi
    {
        public static string Startup => S.SettingsUi.Startup;
        public static string Service => S.SettingsUi.Service;
        public static string Monitoring => S.SettingsUi.Monitoring;
        public static string Schedule => S.SettingsUi.Schedule;
        public static string Language => S.SettingsUi.Language;
        public static string About => S.SettingsUi.About;
        public static string License => S.SettingsUi.License;
        public static string Lists => S.SettingsUi.Lists;
        public static string ListsHint => S.SettingsUi.ListsHint;
        public static string Curl => S.SettingsUi.Curl;
        public static string GameFilter => S.SettingsUi.GameFilter;
        public static string BypassExcludeDomains => S.SettingsUi.BypassExcludeDomains;
        public static string BypassExcludeDomainsHint => S.SettingsUi.BypassExcludeDomainsHint;
        public static string IpSetFilter => S.SettingsUi.IpSetFilter;
        public static string OwnershipNotice => S.SettingsUi.OwnershipNotice;
        public static string AutoSavedHint => S.SettingsUi.AutoSavedHint;

        public static string InstallService => S.SettingsUi.InstallService;
        public static string RemoveService => S.SettingsUi.RemoveService;
        public static string UpdateLists => S.SettingsUi.UpdateLists;
        public static string CheckCurl => S.SettingsUi.CheckCurl;
        public static string ScheduleEnable => S.SettingsUi.ScheduleEnable;
        public static string ScheduleStart => S.SettingsUi.ScheduleStart;
        public static string ScheduleStop => S.SettingsUi.ScheduleStop;
        public static string ScheduleHint => S.SettingsUi.ScheduleHint;
        public static string AdaptiveStrategy => S.SettingsUi.AdaptiveStrategy;
        public static string AdaptiveStrategyHint => S.SettingsUi.AdaptiveStrategyHint;
        public static string AutoStartBypassOnLaunch => S.SettingsUi.AutoStartBypassOnLaunch;
        public static string AutoStartWithWindows => S.SettingsUi.AutoStartWithWindows;
        public static string AutoRestartOnCrash => S.SettingsUi.AutoRestartOnCrash;
        public static string MinimizeToTrayOnClose => S.SettingsUi.MinimizeToTrayOnClose;
        public static string HealthMonitorBackground => S.SettingsUi.HealthMonitorBackground;
        public static string HealthMonitorInterval => S.SettingsUi.HealthMonitorInterval;
        public static string HealthMonitorAutoRestart => S.SettingsUi.HealthMonitorAutoRestart;
        public static string Theme => S.SettingsUi.Theme;
        public static string CheckUpdatesOnStartup => S.SettingsUi.CheckUpdatesOnStartup;
        public static string EnableNotifications => S.SettingsUi.EnableNotifications;
        public static string Maintenance => S.SettingsUi.Maintenance;
        public static string CheckUpdates => S.SettingsUi.CheckUpdates;
        public static string CheckUpdatesHint => S.SettingsUi.CheckUpdatesHint;
        public static string SupportBundle => S.SettingsUi.SupportBundle;
        public static string SupportBundleHint => S.SettingsUi.SupportBundleHint;
        public static string OpenLogsFolder => S.SettingsUi.OpenLogsFolder;
        public static string OpenLogsFolderHint => S.SettingsUi.OpenLogsFolderHint;
        public static string SectionAbout => S.SettingsUi.SectionAbout;
        public static string SectionStartup => S.SettingsUi.SectionStartup;
        public static string SectionBypass => S.SettingsUi.SectionBypass;
        public static string SectionLicense => S.SettingsUi.SectionLicense;
        public static string SectionMaintenance => S.SettingsUi.SectionMaintenance;
        public static string SectionDeveloper => S.SettingsUi.SectionDeveloper;

        public static string ChangelogShowAll => S.SettingsUi.ChangelogShowAll;
        public static string ChangelogShowLess => S.SettingsUi.ChangelogShowLess;

        public static string RemoveLegacyServices => S.SettingsUi.RemoveLegacyServices;
        public static string RemoveLegacyServicesHint => S.SettingsUi.RemoveLegacyServicesHint;
        public static string UninstallApp => S.SettingsUi.UninstallApp;
        public static string UninstallAppHint => S.SettingsUi.UninstallAppHint;
        public static string ActivateWindows => S.SettingsUi.ActivateWindows;
        public static string ActivateWindowsHint => S.SettingsUi.ActivateWindowsHint;

        /// <summary>
        /// The hotkey captions cover four bindable actions plus the recording prompt, the not-set
        /// text and a clear caption. Nothing in this class supplies the names of the keys
        /// themselves.
        /// </summary>
        public static string HotkeysTitle => S.SettingsUi.HotkeysTitle;
        public static string HotkeysHint => S.SettingsUi.HotkeysHint;
        public static string HotkeysEnabled => S.SettingsUi.HotkeysEnabled;
        public static string HotkeyStartBypass => S.SettingsUi.HotkeyStartBypass;
        public static string HotkeyStopBypass => S.SettingsUi.HotkeyStopBypass;
        public static string HotkeyToggleBypass => S.SettingsUi.HotkeyToggleBypass;
        public static string HotkeyShowWindow => S.SettingsUi.HotkeyShowWindow;
        public static string HotkeyPressToRecord => S.SettingsUi.HotkeyPressToRecord;
        public static string HotkeyNotSet => S.SettingsUi.HotkeyNotSet;
        public static string HotkeyClear => S.SettingsUi.HotkeyClear;
    }

    /// <summary>
    /// Control captions for the diagnostics page, read from the DiagnosticsUi sub-object. The
    /// messages its actions produce are in Diagnostics.
    /// </summary>
    public static class DiagnosticsUi
    {
        public static string Title => S.DiagnosticsUi.Title;
        public static string Hint => S.DiagnosticsUi.Hint;
        public static string Run => S.DiagnosticsUi.Run;
        public static string Cancel => S.DiagnosticsUi.Cancel;
        public static string Copy => S.DiagnosticsUi.Copy;
        public static string Export => S.DiagnosticsUi.Export;
        public static string SupportBundle => S.DiagnosticsUi.SupportBundle;
        public static string EmptyHint => S.DiagnosticsUi.EmptyHint;
    }

    /// <summary>
    /// General run-state text, read from the Status sub-object. It has both BypassStopped and
    /// BypassStoppedShort, and Diagnostics and Tray each keep their own bypass running and stopped
    /// keys. A status wording change may therefore need edits in each of those groups.
    /// </summary>
    public static class Status
    {
        public static string Idle => S.Status.Idle;
        public static string BypassActive => S.Status.BypassActive;
        public static string ComponentsMissing => S.Status.ComponentsMissing;
        public static string ServiceRunning => S.Status.ServiceRunning;
        public static string BypassStopped => S.Status.BypassStopped;
        public static string BypassRunning => S.Status.BypassRunning;
        public static string BypassStoppedShort => S.Status.BypassStoppedShort;
    }

    /// <summary>
    /// Only the changelog window's own captions are read here, from the Changelog sub-object.
    /// </summary>
    public static class Changelog
    {
        public static string WindowTitle => S.Changelog.WindowTitle;
        public static string Header => S.Changelog.Header;
        public static string Close => S.Changelog.Close;
        public static string HistoryTitle => S.Changelog.HistoryTitle;
        public static string VersionLabel => S.Changelog.VersionLabel;
    }

    /// <summary>
    /// Text for the code generator and the unlock panel, read from the LicenseAdmin sub-object. The
    /// days, hours, minutes and lifetime labels caption the duration inputs. The range messages for
    /// those inputs are in License, as GenerateDaysRange and GenerateDurationRange.
    /// </summary>
    public static class LicenseAdmin
    {
        public static string GeneratorTitle => S.LicenseAdmin.GeneratorTitle;
        public static string GeneratorHint => S.LicenseAdmin.GeneratorHint;
        public static string TargetMachineId => S.LicenseAdmin.TargetMachineId;
        public static string DaysLabel => S.LicenseAdmin.DaysLabel;
        public static string HoursLabel => S.LicenseAdmin.HoursLabel;
        public static string MinutesLabel => S.LicenseAdmin.MinutesLabel;
        public static string LifetimeLabel => S.LicenseAdmin.LifetimeLabel;
        public static string GenerateButton => S.LicenseAdmin.GenerateButton;
        public static string GeneratedCodeTitle => S.LicenseAdmin.GeneratedCodeTitle;
        public static string CopyCodeButton => S.LicenseAdmin.CopyCodeButton;
        public static string UseMyIdButton => S.LicenseAdmin.UseMyIdButton;
        public static string UnlockTitle => S.LicenseAdmin.UnlockTitle;
        public static string UnlockLoginLabel => S.LicenseAdmin.UnlockLoginLabel;
        public static string UnlockPasswordLabel => S.LicenseAdmin.UnlockPasswordLabel;
        public static string UnlockButton => S.LicenseAdmin.UnlockButton;
        public static string UnlockSuccess => S.LicenseAdmin.UnlockSuccess;
        public static string UnlockGestureHint => S.LicenseAdmin.UnlockGestureHint;
        public static string UnlockFailed => S.LicenseAdmin.UnlockFailed;
        public static string InvalidMachineId => S.LicenseAdmin.InvalidMachineId;
        public static string CodeGenerated => S.LicenseAdmin.CodeGenerated;
        public static string CodeGeneratedForMachine => S.LicenseAdmin.CodeGeneratedForMachine;
        public static string CodeCopied => S.LicenseAdmin.CodeCopied;
    }

    /// <summary>
    /// Text for the developer user list and its actions, read from the DeveloperPanel sub-object.
    /// This is the largest group, holding column headers, per-user and by-id actions, duration
    /// presets, filters, bulk actions and status words. The Format-suffixed entries come back
    /// unformatted, like every other string here.
    /// </summary>
    public static class DeveloperPanel
    {
        public static string Title => S.DeveloperPanel.Title;
        public static string Hint => S.DeveloperPanel.Hint;
        public static string UsersTitle => S.DeveloperPanel.UsersTitle;
        public static string UsersHint => S.DeveloperPanel.UsersHint;
        public static string SearchPlaceholder => S.DeveloperPanel.SearchPlaceholder;
        public static string RefreshButton => S.DeveloperPanel.RefreshButton;
        public static string ColumnMachineId => S.DeveloperPanel.ColumnMachineId;
        public static string ColumnHostname => S.DeveloperPanel.ColumnHostname;
        public static string ColumnIpAddress => S.DeveloperPanel.ColumnIpAddress;
        public static string ColumnStatus => S.DeveloperPanel.ColumnStatus;
        public static string ColumnExpires => S.DeveloperPanel.ColumnExpires;
        public static string ColumnNote => S.DeveloperPanel.ColumnNote;
        public static string RevokeButton => S.DeveloperPanel.RevokeButton;
        public static string RestoreButton => S.DeveloperPanel.RestoreButton;
        public static string IssueButton => S.DeveloperPanel.IssueButton;
        public static string IssueTitle => S.DeveloperPanel.IssueTitle;
        public static string IssueHint => S.DeveloperPanel.IssueHint;
        public static string NoteLabel => S.DeveloperPanel.NoteLabel;
        public static string SaveNoteButton => S.DeveloperPanel.SaveNoteButton;
        public static string EmptyUsers => S.DeveloperPanel.EmptyUsers;
        public static string LoadedUsers => S.DeveloperPanel.LoadedUsers;
        public static string RevokedSuccess => S.DeveloperPanel.RevokedSuccess;
        public static string RestoredSuccess => S.DeveloperPanel.RestoredSuccess;
        public static string IssuedSuccess => S.DeveloperPanel.IssuedSuccess;
        public static string NoteSaved => S.DeveloperPanel.NoteSaved;
        public static string ServerUnavailable => S.DeveloperPanel.ServerUnavailable;
        /// <summary>
        /// There are five status words plus ExpiresLifetime, all plain text. Deciding which one a
        /// user's record gets happens outside AppCopy.
        /// </summary>
        public static string StatusActive => S.DeveloperPanel.StatusActive;
        public static string StatusLifetime => S.DeveloperPanel.StatusLifetime;
        public static string StatusExpired => S.DeveloperPanel.StatusExpired;
        public static string StatusRevoked => S.DeveloperPanel.StatusRevoked;
        public static string StatusNotActivated => S.DeveloperPanel.StatusNotActivated;
        public static string ExpiresLifetime => S.DeveloperPanel.ExpiresLifetime;
        public static string SelectUserHint => S.DeveloperPanel.SelectUserHint;
        public static string RevokeByIdButton => S.DeveloperPanel.RevokeByIdButton;
        public static string RestoreByIdButton => S.DeveloperPanel.RestoreByIdButton;
        public static string AdminUnauthorized => S.DeveloperPanel.AdminUnauthorized;
        public static string ActionsTitle => S.DeveloperPanel.ActionsTitle;
        public static string TargetIdHint => S.DeveloperPanel.TargetIdHint;
        public static string SelectedUserSummaryFormat => S.DeveloperPanel.SelectedUserSummaryFormat;
        public static string ActionsNoTarget => S.DeveloperPanel.ActionsNoTarget;
        public static string SubscriptionSectionTitle => S.DeveloperPanel.SubscriptionSectionTitle;
        public static string ManagementSectionTitle => S.DeveloperPanel.ManagementSectionTitle;
        public static string DurationPresetsTitle => S.DeveloperPanel.DurationPresetsTitle;
        /// <summary>
        /// The Preset and Extend entries are captions only. The periods they name are not stored or
        /// parsed here, so changing the length a preset applies does not change its caption, and
        /// the reverse is also true.
        /// </summary>
        public static string Preset7Days => S.DeveloperPanel.Preset7Days;
        public static string Preset30Days => S.DeveloperPanel.Preset30Days;
        public static string Preset90Days => S.DeveloperPanel.Preset90Days;
        public static string PresetLifetime => S.DeveloperPanel.PresetLifetime;
        public static string StatsFormat => S.DeveloperPanel.StatsFormat;
        public static string FilterAll => S.DeveloperPanel.FilterAll;
        public static string FilterActive => S.DeveloperPanel.FilterActive;
        public static string FilterNotActivated => S.DeveloperPanel.FilterNotActivated;
        public static string FilterRevoked => S.DeveloperPanel.FilterRevoked;
        public static string NewManualIdHint => S.DeveloperPanel.NewManualIdHint;
        public static string ColumnLastSeen => S.DeveloperPanel.ColumnLastSeen;
        public static string ServerStatsTitle => S.DeveloperPanel.ServerStatsTitle;
        public static string ServerStatsFormat => S.DeveloperPanel.ServerStatsFormat;
        public static string Extend7Days => S.DeveloperPanel.Extend7Days;
        public static string Extend30Days => S.DeveloperPanel.Extend30Days;
        public static string ExtendSuccess => S.DeveloperPanel.ExtendSuccess;
        public static string ExtendNoSubscription => S.DeveloperPanel.ExtendNoSubscription;
        public static string BulkSelectedFormat => S.DeveloperPanel.BulkSelectedFormat;
        public static string BulkRevokeButton => S.DeveloperPanel.BulkRevokeButton;
        public static string BulkRestoreButton => S.DeveloperPanel.BulkRestoreButton;
        public static string BulkRevokedSuccess => S.DeveloperPanel.BulkRevokedSuccess;
        public static string BulkRestoredSuccess => S.DeveloperPanel.BulkRestoredSuccess;
    }

    /// <summary>
    /// Window-shell text, read from the Shell sub-object. It covers window buttons, the version
    /// line and the messages for missing admin rights, fatal errors and a second running instance.
    /// The AlreadyRunning entries give that last case a title, a status, a detail line and an OK
    /// caption.
    /// </summary>
    public static class Shell
    {
        public static string MiniModeTooltip => S.Shell.MiniModeTooltip;
        public static string Minimize => S.Shell.Minimize;
        public static string MinimizeToTray => S.Shell.MinimizeToTray;
        public static string VersionFormat => S.Shell.VersionFormat;
        public static string AdminRequired => S.Shell.AdminRequired;
        public static string FatalError => S.Shell.FatalError;
        public static string AlreadyRunning => S.Shell.AlreadyRunning;
        public static string AlreadyRunningTitle => S.Shell.AlreadyRunningTitle;
        public static string AlreadyRunningStatus => S.Shell.AlreadyRunningStatus;
        public static string AlreadyRunningDetail => S.Shell.AlreadyRunningDetail;
        public static string AlreadyRunningOk => S.Shell.AlreadyRunningOk;
    }

    /// <summary>
    /// Tray menu items, notifications and tooltip pieces, read from the Tray sub-object. The
    /// tooltip is not assembled here: TooltipActive, TooltipIdle, TelegramSuffix,
    /// TooltipInfrastructure and the Infrastructure entries are separate strings, and any joining
    /// happens in the caller.
    /// </summary>
    public static class Tray
    {
        public static string OpenApp => S.Tray.OpenApp;
        public static string StartBypass => S.Tray.StartBypass;
        public static string StopBypass => S.Tray.StopBypass;
        public static string Strategy => S.Tray.Strategy;
        public static string SmartSetup => S.Tray.SmartSetup;
        public static string StartTelegramProxy => S.Tray.StartTelegramProxy;
        public static string StopTelegramProxy => S.Tray.StopTelegramProxy;
        public static string Diagnostics => S.Tray.Diagnostics;
        public static string BypassSection => S.Tray.BypassSection;
        public static string Exit => S.Tray.Exit;
        public static string OpenBypassSection => S.Tray.OpenBypassSection;
        public static string MinimizedToTray => S.Tray.MinimizedToTray;
        public static string NoStrategyAvailable => S.Tray.NoStrategyAvailable;
        public static string BypassStarted => S.Tray.BypassStarted;
        public static string BypassStopped => S.Tray.BypassStopped;
        public static string SmartSetupStarted => S.Tray.SmartSetupStarted;
        public static string TelegramProxyStarted => S.Tray.TelegramProxyStarted;
        public static string TelegramProxyStopped => S.Tray.TelegramProxyStopped;
        public static string TooltipActive => S.Tray.TooltipActive;
        public static string TooltipIdle => S.Tray.TooltipIdle;
        public static string TelegramSuffix => S.Tray.TelegramSuffix;
        /// <summary>
        /// The Infrastructure entries come as pairs: OK or missing for WinDivert, and OK or stopped
        /// for BFE. Choosing the member of a pair is up to whoever checks those components.
        /// </summary>
        public static string InfrastructureWinDivertOk => S.Tray.InfrastructureWinDivertOk;
        public static string InfrastructureWinDivertMissing => S.Tray.InfrastructureWinDivertMissing;
        public static string InfrastructureBfeOk => S.Tray.InfrastructureBfeOk;
        public static string InfrastructureBfeStopped => S.Tray.InfrastructureBfeStopped;
        public static string TooltipInfrastructure => S.Tray.TooltipInfrastructure;
        public static string NotificationQuickFixSuccess => S.Tray.NotificationQuickFixSuccess;
    }

    /// <summary>
    /// License status, activation and error text, read from the License sub-object. Durations are
    /// split into pieces (DurationDays, DurationHours, DurationMinutes, DurationSeparator), and
    /// ActiveUntil has day, hour and minute variants. Joining them is left to the caller, because
    /// nothing here concatenates strings.
    /// </summary>
    public static class License
    {
        public static string NotRequired => S.License.NotRequired;
        public static string NotRequiredOnMachine => S.License.NotRequiredOnMachine;
        public static string InvalidCode => S.License.InvalidCode;
        public static string CodeAlreadyUsed => S.License.CodeAlreadyUsed;
        public static string LifetimeActivated => S.License.LifetimeActivated;
        public static string ActivatedForDays => S.License.ActivatedForDays;
        public static string ActivatedForPeriod => S.License.ActivatedForPeriod;
        public static string NotActivated => S.License.NotActivated;
        public static string BoundToOtherMachine => S.License.BoundToOtherMachine;
        public static string LifetimeLicense => S.License.LifetimeLicense;
        public static string Expired => S.License.Expired;
        public static string ActiveUntil => S.License.ActiveUntil;
        public static string ActiveUntilHours => S.License.ActiveUntilHours;
        public static string ActiveUntilMinutes => S.License.ActiveUntilMinutes;
        public static string DurationDays => S.License.DurationDays;
        public static string DurationHours => S.License.DurationHours;
        public static string DurationMinutes => S.License.DurationMinutes;
        public static string DurationSeparator => S.License.DurationSeparator;
        public static string EnterCode => S.License.EnterCode;
        public static string InvalidOrCorrupted => S.License.InvalidOrCorrupted;
        public static string LegacyFormat => S.License.LegacyFormat;
        public static string WrongMachine => S.License.WrongMachine;
        public static string GenerateDaysRange => S.License.GenerateDaysRange;
        public static string GenerateDurationRange => S.License.GenerateDurationRange;
        public static string Revoked => S.License.Revoked;
        public static string ServerRequired => S.License.ServerRequired;
        public static string ServerRejected => S.License.ServerRejected;
        public static string TrialActive => S.License.TrialActive;
        public static string TrialStartedNotification => S.License.TrialStartedNotification;
        public static string ExpiringSoon => S.License.ExpiringSoon;
    }

    /// <summary>
    /// Holds a single entry, the save-file dialog filter, read from the Common sub-object. Each
    /// page has its own ExportDialogTitle key, but there is only this one filter key, so changing
    /// it affects every place that reads it.
    /// </summary>
    public static class Common
    {
        public static string SaveFileFilter => S.Common.SaveFileFilter;
    }

    /// <summary>
    /// Text for checking, downloading and applying updates, read from the Update sub-object.
    /// DownloadConfirmTitle and DownloadConfirm are separate keys for one confirmation. The failure
    /// entries are distinct for the check, download, apply and package steps.
    /// </summary>
    public static class Update
    {
        public static string NotConfigured => S.Update.NotConfigured;
        public static string VersionReadFailed => S.Update.VersionReadFailed;
        public static string UpdateAvailable => S.Update.UpdateAvailable;
        public static string UpToDate => S.Update.UpToDate;
        public static string CheckFailed => S.Update.CheckFailed;
        public static string ManualDownloadHint => S.Update.ManualDownloadHint;
        public static string DownloadConfirmTitle => S.Update.DownloadConfirmTitle;
        public static string DownloadConfirm => S.Update.DownloadConfirm;
        public static string DownloadCancelled => S.Update.DownloadCancelled;
        public static string Downloading => S.Update.Downloading;
        public static string DownloadComplete => S.Update.DownloadComplete;
        public static string DownloadFailed => S.Update.DownloadFailed;
        public static string ApplyComplete => S.Update.ApplyComplete;
        public static string ApplyFailed => S.Update.ApplyFailed;
        public static string InvalidPackage => S.Update.InvalidPackage;
        public static string NoPackageOrInstaller => S.Update.NoPackageOrInstaller;
        public static string WindowTitle => S.Update.WindowTitle;
        public static string StartupChecking => S.Update.StartupChecking;
        public static string SkipButton => S.Update.SkipButton;
    }

    /// <summary>
    /// Progress and result text for the QuickFix sequence, read from the QuickFix sub-object.
    /// Entries ending in Log are separate keys from those without the suffix even where the names
    /// are close, as with BypassActiveLog beside BypassAlreadyActive. Its AutoPickFailed is also
    /// distinct from Bypass.AutoPickFailed.
    /// </summary>
    public static class QuickFix
    {
        public static string CheckingEnvironment => S.QuickFix.CheckingEnvironment;
        public static string FixBlockingIssues => S.QuickFix.FixBlockingIssues;
        public static string CurlRequired => S.QuickFix.CurlRequired;
        public static string PickingStrategy => S.QuickFix.PickingStrategy;
        public static string BypassNotRunningLog => S.QuickFix.BypassNotRunningLog;
        public static string AutoPickFailed => S.QuickFix.AutoPickFailed;
        public static string StrategyPickedLog => S.QuickFix.StrategyPickedLog;
        public static string BypassAlreadyActive => S.QuickFix.BypassAlreadyActive;
        public static string BypassActiveLog => S.QuickFix.BypassActiveLog;
        public static string CheckingConnectivity => S.QuickFix.CheckingConnectivity;
        public static string CurrentStrategy => S.QuickFix.CurrentStrategy;
        public static string SuccessSummary => S.QuickFix.SuccessSummary;
        public static string ConnectivityFailed => S.QuickFix.ConnectivityFailed;
    }

    /// <summary>
    /// Text for the speed test, read from the SpeedTest sub-object. Each Server entry is only a
    /// display name, and no address is held here, so editing a server's text does not change which
    /// server is tested. Nav.SpeedTest and the SpeedTest page entries in Pages are separate keys.
    /// </summary>
    public static class SpeedTest
    {
        public static string Title => S.SpeedTest.Title;
        public static string Hint => S.SpeedTest.Hint;
        public static string Start => S.SpeedTest.Start;
        public static string PingTitle => S.SpeedTest.PingTitle;
        public static string DownloadTitle => S.SpeedTest.DownloadTitle;
        public static string UploadTitle => S.SpeedTest.UploadTitle;
        public static string ServerLabel => S.SpeedTest.ServerLabel;
        public static string ServerCloudflare => S.SpeedTest.ServerCloudflare;
        public static string ServerGoogle => S.SpeedTest.ServerGoogle;
        public static string ServerYandex => S.SpeedTest.ServerYandex;
        public static string ServerMicrosoft => S.SpeedTest.ServerMicrosoft;
        public static string ServerTele2Sweden => S.SpeedTest.ServerTele2Sweden;
        public static string ServerLibrespeedGermany => S.SpeedTest.ServerLibrespeedGermany;
        public static string ServerLibrespeedNetherlands => S.SpeedTest.ServerLibrespeedNetherlands;
        public static string ServerOvhFrance => S.SpeedTest.ServerOvhFrance;
        public static string MeasuringPing => S.SpeedTest.MeasuringPing;
        public static string MeasuringDownload => S.SpeedTest.MeasuringDownload;
        public static string MeasuringUpload => S.SpeedTest.MeasuringUpload;
        public static string Complete => S.SpeedTest.Complete;
        public static string Cancelled => S.SpeedTest.Cancelled;
        public static string Failed => S.SpeedTest.Failed;
        public static string PingFailed => S.SpeedTest.PingFailed;
        public static string DownloadFailed => S.SpeedTest.DownloadFailed;
        public static string UploadFailed => S.SpeedTest.UploadFailed;
        public static string PingValueFormat => S.SpeedTest.PingValueFormat;
        public static string SpeedValueFormat => S.SpeedTest.SpeedValueFormat;
    }

    /// <summary>
    /// Text for the automatic strategy picker, read from the AutoPick sub-object. The Col entries
    /// head a table with five service columns plus strategy and score. The Scope entries name seven
    /// services, so Instagram and WhatsApp have a scope caption but no column caption.
    /// </summary>
    public static class AutoPick
    {
        public static string Title => S.AutoPick.Title;
        public static string Hint => S.AutoPick.Hint;
        public static string ScopeTitle => S.AutoPick.ScopeTitle;
        public static string TestAll => S.AutoPick.TestAll;
        public static string StopOnFirstMatch => S.AutoPick.StopOnFirstMatch;
        public static string ApplyBest => S.AutoPick.ApplyBest;
        public static string Start => S.AutoPick.Start;
        public static string ResultsTitle => S.AutoPick.ResultsTitle;
        public static string ResultsHint => S.AutoPick.ResultsHint;
        public static string ColStrategy => S.AutoPick.ColStrategy;
        public static string ColDiscord => S.AutoPick.ColDiscord;
        public static string ColYouTube => S.AutoPick.ColYouTube;
        public static string ColTelegram => S.AutoPick.ColTelegram;
        public static string ColTwitch => S.AutoPick.ColTwitch;
        public static string ColGitHub => S.AutoPick.ColGitHub;
        public static string ColScore => S.AutoPick.ColScore;
        public static string ScopeDiscord => S.AutoPick.ScopeDiscord;
        public static string ScopeYouTube => S.AutoPick.ScopeYouTube;
        public static string ScopeTelegram => S.AutoPick.ScopeTelegram;
        public static string ScopeTwitch => S.AutoPick.ScopeTwitch;
        public static string ScopeGitHub => S.AutoPick.ScopeGitHub;
        public static string ScopeInstagram => S.AutoPick.ScopeInstagram;
        public static string ScopeWhatsApp => S.AutoPick.ScopeWhatsApp;
        public static string Success => S.AutoPick.Success;
        public static string Failed => S.AutoPick.Failed;
        public static string Cancelled => S.AutoPick.Cancelled;
        public static string ResultsEmpty => S.AutoPick.ResultsEmpty;
    }

    /// <summary>
    /// Notices from the health monitor, read from the HealthMonitor sub-object. The settings
    /// captions for the monitor are in SettingsUi, as HealthMonitorBackground,
    /// HealthMonitorInterval and HealthMonitorAutoRestart.
    /// </summary>
    public static class HealthMonitor
    {
        public static string MonitoringTitle => S.HealthMonitor.MonitoringTitle;
        public static string ConnectivityLost => S.HealthMonitor.ConnectivityLost;
        public static string SwitchedStrategy => S.HealthMonitor.SwitchedStrategy;
        public static string RestartedStrategy => S.HealthMonitor.RestartedStrategy;
    }

    /// <summary>
    /// Text for the WinwsLog group, read from the WinwsLog sub-object. EngineMessage is the general
    /// entry beside the specific ones for version, profiles, hostlist, ipset and WinDivert.
    /// Matching a raw log line to one of these is done wherever that log is read, not here.
    /// </summary>
    public static class WinwsLog
    {
        public static string ModuleVersion => S.WinwsLog.ModuleVersion;
        public static string DesyncProfiles => S.WinwsLog.DesyncProfiles;
        public static string HostlistLoaded => S.WinwsLog.HostlistLoaded;
        public static string IpsetLoaded => S.WinwsLog.IpsetLoaded;
        public static string WinDivertReady => S.WinwsLog.WinDivertReady;
        public static string WinDivertError => S.WinwsLog.WinDivertError;
        public static string EngineMessage => S.WinwsLog.EngineMessage;
    }

    /// <summary>
    /// Category names for event history entries. The history's own title and empty text are in
    /// Home, as EventHistoryTitle and EventHistoryEmpty.
    /// </summary>
    public static class Events
    {
        public static string CategoryBypass => S.Events.CategoryBypass;
        public static string CategoryTelegram => S.Events.CategoryTelegram;
        public static string CategorySchedule => S.Events.CategorySchedule;
        public static string CategoryMonitor => S.Events.CategoryMonitor;
        public static string CategoryLicense => S.Events.CategoryLicense;
        public static string CategoryUpdate => S.Events.CategoryUpdate;
    }

    /// <summary>
    /// Returns an unnamed (title, subtitle) tuple for a section id, so callers must take the first
    /// item as the title. Matching is exact and case-sensitive. "fixes" gets the Bypass pair, and
    /// both "autopick" and "speedtest" get the AutoPick pair. Any other value, including null,
    /// empty, "home" or a differently cased id like "Logs", falls back to the Home pair. For
    /// example, "stability" reads Pages.StabilityTitle and then Pages.StabilitySubtitle, each
    /// through S separately.
    /// </summary>
    public static (string, string) GetPageCopy(string sectionId) => sectionId switch
    {
        "fixes" => (Pages.BypassTitle, Pages.BypassSubtitle),
        "autopick" or "speedtest" => (Pages.AutoPickTitle, Pages.AutoPickSubtitle),
        "telegram" => (Pages.TelegramTitle, Pages.TelegramSubtitle),
        "logs" => (Pages.LogsTitle, Pages.LogsSubtitle),
        "diagnostics" => (Pages.DiagnosticsTitle, Pages.DiagnosticsSubtitle),
        "developer" => (Pages.DeveloperTitle, Pages.DeveloperSubtitle),
        "settings" => (Pages.SettingsTitle, Pages.SettingsSubtitle),
        "stability" => (Pages.StabilityTitle, Pages.StabilitySubtitle),
        _ => (Pages.HomeTitle, Pages.HomeSubtitle)
    };

    /// <summary>
    /// Returns the navigation label for a section id, using the same ids and the same exact-match
    /// rule as GetPageCopy; "speedtest" gets Nav.AutoPick. There is no "stability" arm here, so
    /// that id returns Nav.Home even though GetPageCopy gives it the Stability pair. A new section
    /// id needs an arm in both methods, or it falls back to Home in whichever method lacks one.
    /// </summary>
    public static string GetNavTitle(string sectionId) => sectionId switch
    {
        "fixes" => Nav.Bypass,
        "autopick" => Nav.AutoPick,
        "speedtest" => Nav.AutoPick,
        "telegram" => Nav.Telegram,
        "logs" => Nav.Logs,
        "diagnostics" => Nav.Diagnostics,
        "developer" => Nav.Developer,
        "settings" => Nav.Settings,
        _ => Nav.Home
    };
}
