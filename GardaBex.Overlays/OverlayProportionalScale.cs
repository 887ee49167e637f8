using System;
using System.Windows;
using System.Windows.Media;

namespace GardaBex.Overlays;

/// <summary>
/// Gives an overlay window proportional resize behavior even though the window
/// is declared with <c>SizeToContent="WidthAndHeight"</c>: the window's
/// <c>Width</c>/<c>Height</c> are set to its natural (design-time) size and the
/// single root <see cref="FrameworkElement"/> gets a
/// <see cref="ScaleTransform"/> that keeps the whole shape (cards, text, the
/// column splits) proportional to the window as the user drags an edge.
///
/// Usage from an overlay's constructor:
///   OverlayProportionalScale.Attach(this);
///
/// Clamps to [<see cref="MinScale"/>, <see cref="MaxScale"/>] times the
/// design-time base so a tiny drag doesn't crush the overlay into unreadability
/// and a huge drag doesn't blow it past your screen.
/// </summary>
public static class OverlayProportionalScale
{
    /// <summary>
    /// Lower bound on the uniform scale: a window dragged to a quarter of its design size still
    /// renders content at half size.
    /// </summary>
    private const double MinScale = 0.5;
    private const double MaxScale = 3.0;

    /// <summary>
    /// Wire up proportional scaling for <paramref name="window"/>. Safe to
    /// call once per window; calling again is a no-op (the attached state
    /// guards against double-attachment).
    /// </summary>
    public static void Attach(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        // Window.Tag doubles as the attach marker, so any other code that writes Tag makes a
        // second Attach wire up a second pair of handlers.
        if (window.Tag is ScaleState)
        {
            return; // already attached
        }
        var state = new ScaleState();
        window.Tag = state;

        // Capture the design-time size on first layout pass; the window's
        // Width/Height get pinned to these values and a ScaleTransform is
        // layered on top whenever the user resizes.
        window.Loaded += (_, _) =>
        {
            // Loaded fires again whenever the window is re-added to a visual tree, so the design
            // size is measured only once.
            if (state.DesignWidth > 0)
            {
                return;
            }
            // ActualWidth/ActualHeight on Loaded may still be 0 while the layout
            // pass is in-flight; one extra dispatch resolves it.
            window.Dispatcher.BeginInvoke(() =>
            {
                if (state.DesignWidth > 0)
                {
                    return;
                }
                // Falls back to the declared Width/Height when layout still reports 0; both are
                // NaN under SizeToContent, and NaN fails the next check as 0 does.
                state.DesignWidth = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                state.DesignHeight = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
                // Without a positive design size the ratios below would divide by zero or NaN, so
                // scaling stays off until a later Loaded.
                if (!(state.DesignWidth > 0) || !(state.DesignHeight > 0))
                {
                    return;
                }

                // Pin the window to its natural size — disables auto-expand
                // and keeps the layout pass the same as before for the
                // children inside.
                if (window.SizeToContent != SizeToContent.Manual)
                {
                    window.SizeToContent = SizeToContent.Manual;
                    // Pinning must happen before ApplyScale: under auto-size, the scaled content
                    // would grow the window, which would grow the scale again.
                    window.Width = state.DesignWidth;
                    window.Height = state.DesignHeight;
                }
                ApplyScale(window, state);
            });
        };

        // SizeChanged can fire before the deferred measurement, and ApplyScale ignores those calls
        // until DesignWidth is set.
        window.SizeChanged += (_, _) => ApplyScale(window, state);
    }

    private static void ApplyScale(Window window, ScaleState state)
    {
        if (!(state.DesignWidth > 0) || !(state.DesignHeight > 0))
        {
            return; // not yet past Loaded; layout pass is still settling
        }
        if (window.Content is not FrameworkElement root)
        {
            return;
        }
        // Example: design 380×300 dragged to 570×300 gives scaleX 1.5 and scaleY 1.0, so min picks
        // 1.0 and the content fits both axes.
        var scaleX = window.ActualWidth / state.DesignWidth;
        var scaleY = window.ActualHeight / state.DesignHeight;
        // Uniform scale keeps the typography + ratios consistent regardless of
        // which edge the user is dragging; non-uniform stretch makes every
        // overlay look weird when only one axis moves.
        var raw = Math.Min(scaleX, scaleY);
        // Clamping means a window outside 0.5×–3× of design size leaves empty space or crops the
        // content instead of scaling further.
        var clamped = Math.Clamp(raw, MinScale, MaxScale);

        // The existing transform is mutated when present, but the overlays install their own on
        // RootGrid, not on the window content root.
        if (root.LayoutTransform is ScaleTransform transform)
        {
            transform.ScaleX = clamped;
            transform.ScaleY = clamped;
        }
        else
        {
            root.LayoutTransform = new ScaleTransform(clamped, clamped);
        }
    }

    private sealed class ScaleState
    {
        /// <summary>
        /// -1 marks "not yet measured"; every check uses &gt; 0 so a zero measurement is treated
        /// the same way.
        /// </summary>
        public double DesignWidth { get; set; } = -1;
        public double DesignHeight { get; set; } = -1;
    }
}
