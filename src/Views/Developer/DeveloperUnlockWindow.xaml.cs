using System.Windows;
using Detour.ViewModels.Settings;

namespace Detour.Views.Developer;

public partial class DeveloperUnlockWindow
{
    public DeveloperUnlockWindow(DeveloperUnlockViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Closing with true tells the ShowDialog caller the unlock went through.
        viewModel.UnlockSucceeded += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // False reports to the ShowDialog caller that the user cancelled.
        DialogResult = false;
        Close();
    }
}
