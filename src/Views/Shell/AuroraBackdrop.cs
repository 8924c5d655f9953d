using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Detour.Views.Shell;

/// <summary>
/// Decorative window background: the palette background with a soft accent glow in the top-left
/// corner. Both follow a theme switch. MainWindow collapses it while minimized or hidden.
/// </summary>
public sealed class AuroraBackdrop : Grid
{
    public AuroraBackdrop()
    {
        IsHitTestVisible = false;
        ClipToBounds = true;
        SetResourceReference(BackgroundProperty, "BackgroundBrush");

        var glow = new Ellipse
        {
            Width = 520,
            Height = 360,
            Opacity = 0.12,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(-160, -180, 0, 0),
            Effect = new BlurEffect { Radius = 120 }
        };
        glow.SetResourceReference(Shape.FillProperty, "AccentBrush");
        Children.Add(glow);
    }
}
