/*
 * Code-behind for the diagnostics view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Detour.Views.Diagnostics;

public partial class DiagnosticsView : UserControl
{
    public DiagnosticsView()
    {
        InitializeComponent();
    }
}
