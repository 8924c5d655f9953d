/*
 * Forwards the view's Loaded event to HomeViewModel.OnViewLoaded, and does nothing when the
 * DataContext is another type.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Home;

namespace Detour.Views.Home;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loaded can fire again when the view re-enters the tree, so OnViewLoaded may run more than
    /// once.
    /// </summary>
    private void HomeView_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is HomeViewModel viewModel)
        {
            viewModel.OnViewLoaded();
        }
    }
}
