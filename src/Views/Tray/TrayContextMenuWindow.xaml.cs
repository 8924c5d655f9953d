using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Detour.Infrastructure.Wpf;
using Detour.Services.App;

namespace Detour.Views.Tray;

/// <summary>
/// The tray icon's right-click menu: a borderless popup at the mouse position that closes when it
/// loses focus. A row with Children opens them as a new menu in its place.
/// </summary>
public partial class TrayContextMenuWindow : Window
{
    private readonly System.Drawing.Point _cursor;
    private bool _isClosing;

    private TrayContextMenuWindow(IReadOnlyList<TrayMenuEntry> entries, System.Drawing.Point cursor)
    {
        InitializeComponent();
        Entries.ItemsSource = entries;
        _cursor = cursor;

        SourceInitialized += (_, _) =>
            TaskbarGhostWindowHider.HideFromTaskSwitch(new WindowInteropHelper(this).Handle);
        Loaded += (_, _) => PlaceAtCursor();
        Deactivated += (_, _) => CloseOnce();
    }

    public static void ShowAtCursor(IReadOnlyList<TrayMenuEntry> entries)
    {
        var menu = new TrayContextMenuWindow(entries, System.Windows.Forms.Control.MousePosition);
        menu.Show();
        menu.Activate();
    }

    /// <summary>
    /// The cursor comes in device pixels; the menu opens above and to the left of it (the tray sits
    /// at the bottom right) and is kept inside the work area.
    /// </summary>
    private void PlaceAtCursor()
    {
        var fromDevice = PresentationSource.FromVisual(this)?.CompositionTarget.TransformFromDevice ?? Matrix.Identity;
        var point = fromDevice.Transform(new Point(_cursor.X, _cursor.Y));
        var area = SystemParameters.WorkArea;
        Left = Math.Max(area.Left, Math.Min(point.X - ActualWidth, area.Right - ActualWidth));
        Top = Math.Max(area.Top, Math.Min(point.Y - ActualHeight, area.Bottom - ActualHeight));
    }

    private void EntryButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: TrayMenuEntry entry })
        {
            return;
        }

        CloseOnce();
        if (entry.Children is { Count: > 0 } children)
        {
            ShowAtCursor(children);
            return;
        }

        entry.Click?.Invoke();
    }

    /// <summary>
    /// Closing deactivates the window, and Close may not be called again while it closes.
    /// </summary>
    private void CloseOnce()
    {
        if (_isClosing)
        {
            return;
        }

        _isClosing = true;
        Close();
    }
}
