/*
 * Keeps the users grid's column headers in step with the header text from
 * DeveloperLicenseViewModel and reports the grid's multi-selection back to it. Headers are applied
 * on Loaded, on every DataContext change, and whenever one of the five column-text properties
 * changes. The PropertyChanged subscription moves with the DataContext.
 */
using System.Collections.Generic;
using System.Windows;
using Detour.Models.Admin;
using Detour.Models.App;
using System.Windows.Controls;
using Detour.ViewModels.Settings;

namespace Detour.Views.Developer;

public partial class DeveloperView
{
    public DeveloperView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Applies the headers again on each Loaded, which can fire more than once when the view is
    /// re-added to the tree.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is not DeveloperLicenseViewModel viewModel)
        {
            return;
        }

        ApplyColumnHeaders(viewModel);
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing the old view model stops it from driving header updates on this view after
        // it has been replaced.
        if (e.OldValue is DeveloperLicenseViewModel oldVm)
        {
            oldVm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (e.NewValue is DeveloperLicenseViewModel newVm)
        {
            newVm.PropertyChanged += OnViewModelPropertyChanged;
            ApplyColumnHeaders(newVm);
        }
    }

    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not DeveloperLicenseViewModel viewModel)
        {
            return;
        }

        // Only the five column-text properties trigger a refresh; any other property change is
        // ignored.
        if (e.PropertyName is nameof(DeveloperLicenseViewModel.ColumnMachineId)
            or nameof(DeveloperLicenseViewModel.ColumnHostname)
            or nameof(DeveloperLicenseViewModel.ColumnStatus)
            or nameof(DeveloperLicenseViewModel.ColumnExpires)
            or nameof(DeveloperLicenseViewModel.ColumnNote))
        {
            ApplyColumnHeaders(viewModel);
        }
    }

    /// <summary>
    /// DataGrid columns are not part of the visual tree and do not inherit the DataContext, so
    /// their headers are assigned here by position: 0 machine id, 1 hostname, 2 status, 3 expires,
    /// 4 note.
    /// </summary>
    private void ApplyColumnHeaders(DeveloperLicenseViewModel viewModel)
    {
        // With fewer than five columns nothing is set, which avoids indexing past the end.
        if (UsersGrid.Columns.Count < 5)
        {
            return;
        }

        UsersGrid.Columns[0].Header = viewModel.ColumnMachineId;
        UsersGrid.Columns[1].Header = viewModel.ColumnHostname;
        UsersGrid.Columns[2].Header = viewModel.ColumnStatus;
        UsersGrid.Columns[3].Header = viewModel.ColumnExpires;
        UsersGrid.Columns[4].Header = viewModel.ColumnNote;
    }

    /// <summary>
    /// SelectedItems is non-generic, so it is filtered down to DeveloperLicenseUser items. The view
    /// model receives the full current selection on every change, not the difference from the last
    /// one.
    /// </summary>
    private void UsersGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not DeveloperLicenseViewModel viewModel)
        {
            return;
        }

        var selected = new List<DeveloperLicenseUser>();
        foreach (var item in UsersGrid.SelectedItems)
        {
            if (item is DeveloperLicenseUser user)
            {
                selected.Add(user);
            }
        }

        viewModel.UpdateGridSelection(selected);
    }
}
