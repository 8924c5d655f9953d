using System.Windows;
using Detour.Core.Localization;

namespace Detour.Views.Shell;

/// <summary>
/// Shown by a second launch when the running copy could not be brought forward. The OK button is
/// the cancel button, so it closes the dialog.
/// </summary>
public partial class AlreadyRunningWindow : Window
{
    public AlreadyRunningWindow(ShellStrings strings)
    {
        InitializeComponent();
        DataContext = strings;
    }
}
