/*
 * Calls StabilityDetailViewModel.OnViewLoaded whenever the view loads. If the DataContext is not
 * that view model type, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Home;

namespace Detour.Views.Home;

public partial class StabilityDetailView : UserControl
{
    public StabilityDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loaded can fire several times for one instance, so OnViewLoaded must tolerate repeated
    /// calls.
    /// </summary>
    private void StabilityDetailView_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is StabilityDetailViewModel viewModel)
        {
            viewModel.OnViewLoaded();
        }
    }
}
