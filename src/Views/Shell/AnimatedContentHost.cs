using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Detour.Views.Shell;

/// <summary>
/// Page host. Each new content slides in from the side given by SlideDirection (1 from the right,
/// -1 from the left) and fades in. The same content set again does not animate.
/// </summary>
public sealed class AnimatedContentHost : ContentControl
{
    public static readonly DependencyProperty SlideDirectionProperty = DependencyProperty.Register(
        nameof(SlideDirection), typeof(int), typeof(AnimatedContentHost), new PropertyMetadata(1));

    private static readonly Duration SlideDuration = TimeSpan.FromMilliseconds(220);

    private readonly TranslateTransform _offset = new();

    public AnimatedContentHost()
    {
        RenderTransform = _offset;
    }

    public int SlideDirection
    {
        get => (int)GetValue(SlideDirectionProperty);
        set => SetValue(SlideDirectionProperty, value);
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
        base.OnContentChanged(oldContent, newContent);
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        _offset.BeginAnimation(
            TranslateTransform.XProperty,
            new DoubleAnimation(40 * SlideDirection, 0, SlideDuration) { EasingFunction = ease });
        BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, SlideDuration));
    }
}
