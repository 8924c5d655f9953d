namespace Detour.Core.Localization;

/// <summary>
/// Text for the tray icon's menu, notifications and tooltip, held as init-only strings defaulting
/// to empty.
/// </summary>
public sealed class TrayStrings
{
    /// <summary>
    /// Menu items come first. Start and Stop pairs exist for both the bypass and the Telegram
    /// proxy.
    /// </summary>
    public string OpenApp { get; init; } = string.Empty;
    public string StartBypass { get; init; } = string.Empty;
    public string StopBypass { get; init; } = string.Empty;
    public string Strategy { get; init; } = string.Empty;
    public string SmartSetup { get; init; } = string.Empty;
    public string StartTelegramProxy { get; init; } = string.Empty;
    public string StopTelegramProxy { get; init; } = string.Empty;
    public string Diagnostics { get; init; } = string.Empty;
    public string BypassSection { get; init; } = string.Empty;
    public string Exit { get; init; } = string.Empty;
    public string OpenBypassSection { get; init; } = string.Empty;
    /// <summary>
    /// From MinimizedToTray onward the entries report outcomes rather than menu commands, such as
    /// BypassStarted and TelegramProxyStopped.
    /// </summary>
    public string MinimizedToTray { get; init; } = string.Empty;
    public string NoStrategyAvailable { get; init; } = string.Empty;
    public string BypassStarted { get; init; } = string.Empty;
    public string BypassStopped { get; init; } = string.Empty;
    public string SmartSetupStarted { get; init; } = string.Empty;
    public string TelegramProxyStarted { get; init; } = string.Empty;
    public string TelegramProxyStopped { get; init; } = string.Empty;
    public string TooltipActive { get; init; } = string.Empty;
    public string TooltipIdle { get; init; } = string.Empty;
    public string TelegramSuffix { get; init; } = string.Empty;
    /// <summary>
    /// The Infrastructure entries pair an OK and a problem state for WinDivert and for BFE.
    /// TooltipInfrastructure sits alongside TooltipActive and TooltipIdle.
    /// </summary>
    public string InfrastructureWinDivertOk { get; init; } = string.Empty;

    public string InfrastructureWinDivertMissing { get; init; } = string.Empty;
    public string InfrastructureBfeOk { get; init; } = string.Empty;
    public string InfrastructureBfeStopped { get; init; } = string.Empty;
    public string TooltipInfrastructure { get; init; } = string.Empty;
    public string NotificationQuickFixSuccess { get; init; } = string.Empty;
}
