/*
 * Gives a window resize borders by answering WM_NCHITTEST itself: Attach installs a message hook
 * once the HWND exists, and HitTest maps the cursor to an edge or corner code when resizing is
 * allowed.
 */
using System.Windows;
using System.Windows.Interop;

namespace Detour.Infrastructure.Wpf;

public static class WindowResizeHelper
{
    private const int WmNcHitTest = 0x0084;
    private const int HtLeft = 10;
    private const int HtRight = 11;
    private const int HtTop = 12;
    private const int HtTopLeft = 13;
    private const int HtTopRight = 14;
    private const int HtBottom = 15;
    private const int HtBottomLeft = 16;
    private const int HtBottomRight = 17;

    public static void Attach(Window window, int borderThickness = 6, Func<bool>? canResize = null)
    {
        window.SourceInitialized += (_, _) =>
        {
            if (PresentationSource.FromVisual(window) is HwndSource source)
            {
                // The hook sees every message of the window; it is added in SourceInitialized
                // because only then does an HwndSource exist.
                source.AddHook((nint hwnd, int msg, nint wParam, nint lParam, ref bool handled) =>
                    HitTest(msg, lParam, ref handled, window, borderThickness, canResize));
            }
        };
    }

    private static nint HitTest(int msg, nint lParam, ref bool handled, Window window, int borderThickness, Func<bool>? canResize)
    {
        if (msg != WmNcHitTest)
        {
            return IntPtr.Zero;
        }

        if (window.ResizeMode != ResizeMode.CanResize ||
            window.WindowState == WindowState.Maximized ||
            canResize?.Invoke() == false)
        {
            return IntPtr.Zero;
        }

        // lParam packs screen x in its low 16 bits and y in the next 16; the short casts keep
        // negative coordinates on monitors left of or above the primary one.
        var screenX = unchecked((short)((long)lParam & 0xffff));
        var screenY = unchecked((short)(((long)lParam >> 16) & 0xffff));
        var point = window.PointFromScreen(new Point(screenX, screenY));
        var width = window.ActualWidth;
        var height = window.ActualHeight;
        if (width <= 0 || height <= 0)
        {
            return IntPtr.Zero;
        }

        // Bands are measured in window units after PointFromScreen. With width 800 and thickness
        // 6, x 797 counts as right since 797 >= 794, and y 3 counts as top, giving HtTopRight.
        var left = point.X <= borderThickness;
        var right = point.X >= width - borderThickness;
        var top = point.Y <= borderThickness;
        var bottom = point.Y >= height - borderThickness;

        var result = 0;
        // Corners are tested first, so a point in two bands resizes diagonally.
        if (top && left)
        {
            result = HtTopLeft;
        }
        else if (top && right)
        {
            result = HtTopRight;
        }
        else if (bottom && left)
        {
            result = HtBottomLeft;
        }
        else if (bottom && right)
        {
            result = HtBottomRight;
        }
        else if (left)
        {
            result = HtLeft;
        }
        else if (right)
        {
            result = HtRight;
        }
        else if (top)
        {
            result = HtTop;
        }
        else if (bottom)
        {
            result = HtBottom;
        }

        // Zero leaves handled false, so the window's default hit testing decides.
        if (result == 0)
        {
            return IntPtr.Zero;
        }

        handled = true;
        return new IntPtr(result);
    }
}
