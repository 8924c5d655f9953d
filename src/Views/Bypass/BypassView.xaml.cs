/*
 * Hosts the bypass page and keeps the comparison grid's five column headers in sync with the view
 * model's localized titles. It attaches the property handler on load and detaches it on unload. On
 * load it also applies the headers before activating the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Bypass;

namespace Detour.Views.Bypass;

public partial class BypassView : UserControl
{
    public BypassView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not BypassViewModel viewModel)
        {
            return;
        }

        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        ApplyComparisonHeaders(viewModel);
        viewModel.OnViewActivated();
    }

    /// <summary>
    /// The view model outlives the view, so the handler goes with the view; the next load adds it again.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is BypassViewModel viewModel)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not BypassViewModel viewModel)
        {
            return;
        }

        // Any of the five comparison titles changing rewrites all five headers.
        if (e.PropertyName is nameof(BypassViewModel.ComparisonColStrategy)
            or nameof(BypassViewModel.ComparisonColHttp)
            or nameof(BypassViewModel.ComparisonColPing)
            or nameof(BypassViewModel.ComparisonColScore)
            or nameof(BypassViewModel.ComparisonColWhen))
        {
            ApplyComparisonHeaders(viewModel);
        }
    }

    private void ApplyComparisonHeaders(BypassViewModel viewModel)
    {
        // With fewer than five columns the fixed indices below would not fit, so headers are left
        // unchanged.
        if (ComparisonGrid.Columns.Count < 5)
        {
            return;
        }

        // Headers are plain strings here, with no tooltip. Columns follow strategy, HTTP, ping,
        // score, when.
        ComparisonGrid.Columns[0].Header = viewModel.ComparisonColStrategy;
        ComparisonGrid.Columns[1].Header = viewModel.ComparisonColHttp;
        ComparisonGrid.Columns[2].Header = viewModel.ComparisonColPing;
        ComparisonGrid.Columns[3].Header = viewModel.ComparisonColScore;
        ComparisonGrid.Columns[4].Header = viewModel.ComparisonColWhen;
    }
}
