/*
 * Shows the activation view model as a dialog. Its success event sets DialogResult to true and
 * closes the window, the close button sets it to false, and the view model's remote check runs
 * only between Loaded and Closed.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Detour.ViewModels.Activation;
using Detour.Core.Localization;

namespace Detour.Views.Activation;

public partial class ActivationWindow : Window
{
    public ActivationWindow(ActivationViewModel viewModel)
    {
        InitializeComponent();
        Title = AppCopy.Activation.WindowTitle;
        DataContext = viewModel;
        viewModel.ActivationSucceeded += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
        // Start and stop are paired with the window's lifetime, so the check stops however the
        // window closes.
        Loaded += (_, _) => viewModel.StartRemoteCheck();
        Closed += (_, _) => viewModel.StopRemoteCheck();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
