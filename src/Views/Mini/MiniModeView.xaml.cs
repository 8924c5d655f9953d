/*
 * Code-behind for the mini mode view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Detour.Views.Mini;

public partial class MiniModeView : UserControl
{
    public MiniModeView()
    {
        InitializeComponent();
    }
}
