/*
 * Shows DeveloperUnlockViewModel as a dialog. The dialog closes with DialogResult true when the
 * view model raises UnlockSucceeded, and false when the close button is used.
 */
using System.Windows;
using System.Windows.Controls;
using Detour.ViewModels.Settings;

namespace Detour.Views.Developer;

public partial class DeveloperUnlockWindow
{
    public DeveloperUnlockWindow(DeveloperUnlockViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.UnlockSucceeded += (_, _) =>
        {
            // Assigning DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            DialogResult = true;
            Close();
        };
    }

    /// <summary>
    /// PasswordBox.Password can't be bound, so each change is copied to the view model.
    /// </summary>
    private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e) =>
        ((DeveloperUnlockViewModel)DataContext).Password = ((PasswordBox)sender).Password;

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
