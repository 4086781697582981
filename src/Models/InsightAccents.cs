using System.Windows.Media;

namespace ZendeRia.Models;

/// <summary>
/// Shared, frozen palette for the insight-card accent bar and icon foreground
/// (Progress blue, Discovery green, Recommend orange, Warning amber, Muted gray).
/// All brushes are frozen so they can be shared across bindings and threads.
/// </summary>
public static class InsightAccents
{
    /// <summary>
    /// Created once when the type loads. A frozen brush is read-only, so any attempt to animate or
    /// change a shared accent throws instead of recolouring every card.
    /// </summary>
    public static readonly Brush Progress  = Frozen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3B, 0x82, 0xF6)));
    public static readonly Brush Discovery = Frozen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xC5, 0x5E)));
    public static readonly Brush Recommend = Frozen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0x66, 0x00)));
    public static readonly Brush Warning   = Frozen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B)));
    public static readonly Brush Muted     = Frozen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x55, 0x55, 0x80)));

    /// <summary>
    /// Freezes the brush before it reaches the static field, so no thread ever sees an unfrozen
    /// instance.
    /// </summary>
    private static Brush Frozen(SolidColorBrush b) { b.Freeze(); return b; }
}
