/*
 * Code-behind for the changelog content view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Detour.Views.Changelog;

public partial class ChangelogView : UserControl
{
    public ChangelogView()
    {
        InitializeComponent();
    }
}
