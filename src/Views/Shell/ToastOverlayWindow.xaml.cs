/*
 * Window that shows toasts through ToastHostViewModel and passes its native handle to
 * TaskbarGhostWindowHider.HideFromTaskSwitch.
 */
using System.Windows;
using System.Windows.Interop;
using Detour.Infrastructure.Wpf;
using Detour.ViewModels.Shell;

namespace Detour.Views.Shell;

public partial class ToastOverlayWindow
{
    public ToastOverlayWindow(ToastHostViewModel viewModel)
    {
        InitializeComponent();
        ToastHost.DataContext = viewModel;

        // SourceInitialized is the earliest point at which the window's native handle exists.
        SourceInitialized += (_, _) =>
        {
            var handle = new WindowInteropHelper(this).Handle;
            TaskbarGhostWindowHider.HideFromTaskSwitch(handle);
        };
    }
}
