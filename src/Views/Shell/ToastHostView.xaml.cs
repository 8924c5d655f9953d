/*
 * Handles each toast's close button by passing that toast's ToastEntry to the host view model's
 * DismissCommand.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.Models.App;
using Detour.ViewModels.Shell;

namespace Detour.Views.Shell;

public partial class ToastHostView
{
    public ToastHostView()
    {
        InitializeComponent();
    }

    private void ToastCloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ToastHostViewModel viewModel)
        {
            return;
        }

        // Inside a toast template the button's DataContext is the ToastEntry itself, not the host
        // view model.
        if (sender is FrameworkElement { DataContext: ToastEntry entry })
        {
            viewModel.DismissCommand.Execute(entry);
        }

        // The click is marked handled even when no entry was found, but not when the host
        // DataContext is missing.
        e.Handled = true;
    }
}
