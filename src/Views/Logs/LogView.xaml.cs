/*
 * Calls LogViewModel.OnViewActivated every time the view loads, so each return to the view
 * activates it again.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Logs;

namespace Detour.Views.Logs;

public partial class LogView : UserControl
{
    public LogView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is LogViewModel viewModel)
        {
            viewModel.OnViewActivated();
        }
    }
}
