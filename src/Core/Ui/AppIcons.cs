/*
 * Maps page and settings-section ids to icon glyph strings, and several names share one glyph:
 * Diagnostics, BypassSettings and Stability; Bypass and Shield; Network and Connectivity; Telegram
 * and TelegramService; About and Info.
 */
namespace Detour.Core.Ui;

/// <summary>Segoe MDL2 Assets glyphs used with FontFamily.</summary>
public static class AppIcons
{
    public const string Home = "\uE80F";
    public const string Bypass = "\uE72E";
    public const string AutoPick = "\uE734";
    public const string SpeedTest = "\uE9F5";
    public const string Telegram = "\uE724";
    public const string Logs = "\uE8A5";
    public const string Diagnostics = "\uE9D9";
    public const string Developer = "\uE943";
    public const string Settings = "\uE713";
    public const string MiniMode = "\uE740";
    public const string ChevronRight = "\uE70D";
    public const string Close = "\uE711";
    public const string About = "\uE946";
    public const string Startup = "\uE7E8";
    public const string BypassSettings = "\uE9D9";
    public const string License = "\uE785";
    public const string Maintenance = "\uE90F";
    public const string Connectivity = "\uE968";
    public const string Activity = "\uE9D2";
    public const string Stability = "\uE9D9";
    public const string QuickActions = "\uE945";
    public const string Network = "\uE968";
    public const string Shield = "\uE72E";
    public const string Schedule = "\uE823";
    public const string Update = "\uE895";
    public const string Theme = "\uE790";
    public const string Discord = "\uE8D4";
    public const string Youtube = "\uE714";
    public const string TelegramService = "\uE724";
    public const string Success = "\uE73E";
    public const string Warning = "\uE7BA";
    public const string Error = "\uE783";
    public const string Info = "\uE946";

    /// <summary>
    /// Ids match only exactly and case-sensitively, so "About" falls through; any other id,
    /// including null, gets Info, which is the same glyph as About.
    /// </summary>
    public static string ForSettingsSection(string sectionId) => sectionId switch
    {
        "about" => About,
        "startup" => Startup,
        "bypass" => BypassSettings,
        "license" => License,
        "maintenance" => Maintenance,
        _ => Info
    };

    /// <summary>
    /// Uses the same exact matching, so "stability" gets the glyph that "diagnostics" also gets,
    /// and unknown ids or null fall back to Home rather than throwing.
    /// </summary>
    public static string ForPage(string sectionId) => sectionId switch
    {
        "fixes" => Bypass,
        "autopick" => AutoPick,
        "speedtest" => SpeedTest,
        "telegram" => Telegram,
        "logs" => Logs,
        "diagnostics" => Diagnostics,
        "developer" => Developer,
        "settings" => Settings,
        "stability" => Stability,
        _ => Home
    };
}
