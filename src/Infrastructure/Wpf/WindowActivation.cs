/*
 * Brings a WPF window, or the top-level windows of another running copy of the same executable, to
 * the foreground through user32 calls. BringToFront restores and, if needed, re-centres a local
 * window before forcing it forward. TryActivateOtherInstance grants foreground rights, then shows
 * the titled, unowned windows of each other process with the same name. Both paths end in
 * ForceForeground, which briefly attaches this thread's input to the foreground and target threads
 * around SetForegroundWindow.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Detour.Infrastructure.Wpf;

public static class WindowActivation
{
    /// <summary>
    /// ShowWindow commands: 5 shows a window at its current size and 9 restores a minimized one.
    /// AsfwAny (-1) lets any process take the foreground, and GwOwner (4) asks GetWindow for a
    /// window's owner.
    /// </summary>
    private const int SwShow = 5;
    private const int SwRestore = 9;
    private const int AsfwAny = -1;
    private const uint GwOwner = 4;

    private delegate bool EnumWindowsProc(nint hWnd, nint lParam);

    [DllImport("user32.dll", EntryPoint = "EnumWindows")]
    private static extern bool NativeEnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindow")]
    private static extern nint NativeGetWindow(nint hWnd, uint uCmd);

    [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
    private static extern int NativeGetWindowText(nint hWnd, char[] lpString, int nMaxCount);

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint NativeGetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool NativeShowWindow(nint hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
    private static extern bool NativeIsWindowVisible(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool NativeIsIconic(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool NativeSetForegroundWindow(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
    private static extern bool NativeAllowSetForegroundWindow(int dwProcessId);

    [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
    private static extern nint NativeGetForegroundWindow();

    [DllImport("user32.dll", EntryPoint = "BringWindowToTop")]
    private static extern bool NativeBringWindowToTop(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
    private static extern bool NativeAttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
    private static extern uint NativeGetCurrentThreadId();

    public static void BringToFront(Window window)
    {
        window.Show();
        window.ShowInTaskbar = true;
        window.Visibility = Visibility.Visible;
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        EnsureOnScreen(window);
        // EnsureHandle returns the HWND, creating it if needed, so the native calls below always
        // get a real handle.
        var handle = new WindowInteropHelper(window).EnsureHandle();
        ShowNativeIfNeeded(handle);
        window.Activate();
        window.Focus();
        ForceForeground(handle);
    }

    public static void AllowForegroundForOtherInstances()
    {
        try
        {
            // Grants foreground rights to any process first, then to each other instance by id;
            // each Process object is disposed after use.
            NativeAllowSetForegroundWindow(AsfwAny);
            foreach (var process in GetOtherInstances())
            {
                using (process)
                {
                    NativeAllowSetForegroundWindow(process.Id);
                }
            }
        }
        catch
        {
            // Foreground permission is best-effort.
        }
    }

    public static bool TryActivateOtherInstance()
    {
        // Stays true once any window of any other instance was shown; an exception stops the scan
        // but keeps that result.
        var found = false;
        try
        {
            AllowForegroundForOtherInstances();
            foreach (var process in GetOtherInstances())
            {
                using (process)
                {
                    if (TryShowWindowsOfProcess(process.Id))
                    {
                        found = true;
                    }
                }
            }
        }
        catch
        {
        }

        return found;
    }

    private static IEnumerable<Process> GetOtherInstances()
    {
        // Other instances are found by this executable's file name without extension, with
        // "Detour" used when the path is unavailable; the current process is filtered out by id.
        var processName = Path.GetFileNameWithoutExtension(Environment.ProcessPath);
        if (string.IsNullOrWhiteSpace(processName))
        {
            processName = "Detour";
        }

        var currentId = Environment.ProcessId;
        return Process.GetProcessesByName(processName)
            .Where(process => process.Id != currentId);
    }

    private static bool TryShowWindowsOfProcess(int processId)
    {
        var found = false;
        // The callback returns true in every case, so enumeration continues and every matching
        // window is shown, not just the first.
        NativeEnumWindows((hwnd, _) =>
        {
            NativeGetWindowThreadProcessId(hwnd, out var windowProcessId);
            if ((int)windowProcessId != processId)
            {
                return true;
            }

            // Owned windows such as dialogs are skipped, and so are untitled ones; the 256-char
            // buffer only serves to test for a non-empty title.
            if (NativeGetWindow(hwnd, GwOwner) != IntPtr.Zero)
            {
                return true;
            }

            var buffer = new char[256];
            if (NativeGetWindowText(hwnd, buffer, buffer.Length) <= 0)
            {
                return true;
            }

            NativeShowWindow(hwnd, NativeIsIconic(hwnd) ? SwRestore : SwShow);
            ForceForeground(hwnd);
            found = true;
            return true;
        }, IntPtr.Zero);

        return found;
    }

    private static void EnsureOnScreen(Window window)
    {
        // NaN means WPF has no explicit position or size yet, so there is nothing to check.
        if (double.IsNaN(window.Left) || double.IsNaN(window.Top) || double.IsNaN(window.Width) || double.IsNaN(window.Height))
        {
            return;
        }

        var virtualLeft = SystemParameters.VirtualScreenLeft;
        var virtualTop = SystemParameters.VirtualScreenTop;
        var virtualRight = virtualLeft + SystemParameters.VirtualScreenWidth;
        var virtualBottom = virtualTop + SystemParameters.VirtualScreenHeight;

        // The window must reach at least 80 units into the virtual screen on every side. With a
        // virtual screen spanning 0 to 1920, a window at Left 1850 fails because 1850 is not below
        // 1840.
        var overlapsVirtualScreen =
            window.Left < virtualRight - 80 &&
            window.Top < virtualBottom - 80 &&
            window.Left + window.Width > virtualLeft + 80 &&
            window.Top + window.Height > virtualTop + 80;

        if (overlapsVirtualScreen)
        {
            return;
        }

        var workArea = SystemParameters.WorkArea;
        window.WindowState = WindowState.Normal;
        // Centres on the primary work area; Max(0, ...) pins an oversized window to its top-left.
        // For example, a 1000-wide window in a 1920-wide work area gets Left 460.
        window.Left = workArea.Left + Math.Max(0, (workArea.Width - window.Width) / 2);
        window.Top = workArea.Top + Math.Max(0, (workArea.Height - window.Height) / 2);
    }

    private static void ShowNativeIfNeeded(nint hwnd)
    {
        // A minimized window is restored, which also shows it; a hidden one is only shown, and a
        // visible one is left untouched.
        if (NativeIsIconic(hwnd))
        {
            NativeShowWindow(hwnd, SwRestore);
            return;
        }

        if (!NativeIsWindowVisible(hwnd))
        {
            NativeShowWindow(hwnd, SwShow);
        }
    }

    private static void ForceForeground(nint hwnd)
    {
        var foregroundHwnd = NativeGetForegroundWindow();
        var currentThreadId = NativeGetCurrentThreadId();
        var targetThreadId = NativeGetWindowThreadProcessId(hwnd, out _);
        var foregroundThreadId = NativeGetWindowThreadProcessId(foregroundHwnd, out _);

        try
        {
            // Attaching to the foreground and target threads lets this thread's
            // SetForegroundWindow call take effect; zero ids, from a missing window, and this
            // thread itself are skipped.
            if (foregroundThreadId != 0 && foregroundThreadId != currentThreadId)
            {
                NativeAttachThreadInput(currentThreadId, foregroundThreadId, true);
            }

            if (targetThreadId != 0 && targetThreadId != currentThreadId)
            {
                NativeAttachThreadInput(currentThreadId, targetThreadId, true);
            }

            NativeBringWindowToTop(hwnd);
            NativeSetForegroundWindow(hwnd);
        }
        finally
        {
            // Detaches in reverse order under finally, so the thread inputs are not left joined if
            // a call throws.
            if (targetThreadId != 0 && targetThreadId != currentThreadId)
            {
                NativeAttachThreadInput(currentThreadId, targetThreadId, false);
            }

            if (foregroundThreadId != 0 && foregroundThreadId != currentThreadId)
            {
                NativeAttachThreadInput(currentThreadId, foregroundThreadId, false);
            }
        }
    }
}
