using System.Windows;
using System.Windows.Media.Animation;

namespace ZendeRia;

/// <summary>
/// Slides a window in at the right edge of the work area and out past it.
/// </summary>
public sealed class WindowController
{
    internal const double Margin = 12;
    private static readonly Duration SlideDuration = new(TimeSpan.FromMilliseconds(250));
    private bool _shown;

    public void SlideIn(Window window)
    {
        _shown = true;
        var area = SystemParameters.WorkArea;
        var target = area.Right - window.Width - Margin;
        window.Top = area.Bottom - window.Height - Margin;
        if (!window.IsVisible)
        {
            window.Left = area.Right;
            window.Show();
        }
        Slide(window, target, () => window.Activate());
    }

    public void SlideOut(Window window)
    {
        _shown = false;
        if (!window.IsVisible) return;
        Slide(window, SystemParameters.WorkArea.Right, () => { if (!_shown) window.Hide(); });
    }

    private static void Slide(Window window, double toLeft, Action completed)
    {
        var animation = new DoubleAnimation(window.Left, toLeft, SlideDuration)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        animation.Completed += (_, _) =>
        {
            // Release the animated value so Left can be set directly again.
            window.BeginAnimation(Window.LeftProperty, null);
            window.Left = toLeft;
            completed();
        };
        window.BeginAnimation(Window.LeftProperty, animation);
    }
}
