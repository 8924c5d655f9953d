/*
 * Keeps helper windows of this process out of the taskbar and the Alt+Tab list. HideProcessGhosts
 * walks every top-level window and keeps those owned by the current process whose class name
 * contains one of the listed fragments. It passes each of them to HideFromTaskSwitch, which sets
 * the tool-window extended style and clears the app-window style. Errors during the walk are
 * swallowed, so a failure only ends the walk. The native wrappers pick the 32- or 64-bit user32
 * entry point by pointer size.
 */
using System.Runtime.InteropServices;

namespace Detour.Infrastructure.Wpf;

public static class TaskbarGhostWindowHider
{
    private const int GwlExStyle = -20;
    private const int WsExAppWindow = 0x00040000;
    private const int WsExToolWindow = 0x00000080;

    /// <summary>
    /// These are matched as case-insensitive substrings, so any class name that contains one of
    /// them counts.
    /// </summary>
    private static readonly string[] GhostClassFragments =
    [
        "MediaContextNotification",
        "SystemResourceNotify",
        "NotifyIcon"
    ];

    private delegate bool EnumWindowsProc(nint hWnd, nint lParam);

    public static void HideProcessGhosts()
    {
        try
        {
            uint processId = (uint)Environment.ProcessId;
            NativeEnumWindows(
                (hWnd, _) =>
                {
                    NativeGetWindowThreadProcessId(hWnd, out uint windowProcessId);
                    if (windowProcessId != processId)
                    {
                        // Returning true continues the enumeration, and windows of other processes
                        // are left alone.
                        return true;
                    }

                    if (!IsGhostClass(hWnd))
                    {
                        return true;
                    }

                    HideFromTaskSwitch(hWnd);
                    return true;
                },
                IntPtr.Zero);
        }
        catch
        {
        }
    }

    public static void HideFromTaskSwitch(nint hWnd)
    {
        if (hWnd == IntPtr.Zero)
        {
            return;
        }

        int exStyle = NativeGetWindowLong(hWnd, GwlExStyle);
        // For exStyle 0x00040100 this gives 0x00040180 and then 0x00000180; the write is skipped
        // when nothing changes.
        int updated = (exStyle | WsExToolWindow) & ~WsExAppWindow;
        if (updated != exStyle)
        {
            NativeSetWindowLong(hWnd, GwlExStyle, updated);
        }
    }

    private static bool IsGhostClass(nint hWnd)
    {
        System.Text.StringBuilder builder = new(256);
        // A class name is at most 256 characters, so the buffer fits any of them; a result of 0
        // marks a failure, and the window is then not treated as a ghost.
        int length = NativeGetClassName(hWnd, builder, builder.Capacity);
        if (length <= 0)
        {
            return false;
        }

        string className = builder.ToString();
        foreach (string fragment in GhostClassFragments)
        {
            if (className.Contains(fragment, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static int NativeGetWindowLong(nint hWnd, int nIndex)
    {
        // 32-bit user32 exports no GetWindowLongPtr, so only 64-bit processes call it; the
        // extended style fits in 32 bits either way.
        if (IntPtr.Size != 8)
        {
            return NativeGetWindowLong32(hWnd, nIndex);
        }

        return NativeGetWindowLongPtr64(hWnd, nIndex).ToInt32();
    }

    private static void NativeSetWindowLong(nint hWnd, int nIndex, int value)
    {
        if (IntPtr.Size == 8)
        {
            NativeSetWindowLongPtr64(hWnd, nIndex, new IntPtr(value));
            return;
        }

        NativeSetWindowLong32(hWnd, nIndex, value);
    }

    [DllImport("user32.dll", EntryPoint = "EnumWindows")]
    private static extern bool NativeEnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Unicode)]
    private static extern int NativeGetClassName(nint hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint NativeGetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern int NativeGetWindowLong32(nint hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
    private static extern nint NativeGetWindowLongPtr64(nint hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int NativeSetWindowLong32(nint hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
    private static extern nint NativeSetWindowLongPtr64(nint hWnd, int nIndex, nint dwNewLong);
}
