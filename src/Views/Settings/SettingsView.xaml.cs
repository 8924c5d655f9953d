using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Detour.ViewModels.Settings;

namespace Detour.Views.Settings;

public partial class SettingsView
{
    /// <summary>
    /// Nothing here sets up the view beyond loading its XAML.
    /// </summary>
    public SettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each click on the version text counts towards the developer unlock.
    /// </summary>
    private void AppVersionText_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        (DataContext as SettingsViewModel)?.OnVersionClicked();
    }
}
