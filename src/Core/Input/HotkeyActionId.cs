namespace Detour.Core.Input;

/// <summary>
/// Each value is also the id passed to RegisterHotKey, so it stays an int within 0x0000-0xBFFF.
/// </summary>
public enum HotkeyActionId : int
{
    StartBypass = 1,
    StopBypass,
    ToggleBypass,
    ShowWindow
}
