/*
 * Toggles an edit mode on a WPF window. Enabling switches on the resize grip and wraps the
 * window's content in a Grid with a translucent red Border "film" on top, which shows the overlay
 * name and a move cursor. Disabling restores plain resizing and the original content. The wrapping
 * Grid keeps the original root in its Tag, and both the duplicate check and the restore rely on
 * that marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GardaBex.Overlays;

public static class OverlayEditModeHelper
{
    private const string FilmName = "__dorrovikEditFilm";
    /// <summary>
    /// An alpha of 170 out of 255 leaves the content beneath partly visible.
    /// </summary>
    private static readonly Color FilmColor = Color.FromArgb(170, 255, 29, 67);

    public static void SetEditMode(Window window, string overlayName, bool enabled)
    {
        ArgumentNullException.ThrowIfNull(window);

        // If the content is null or not a FrameworkElement, nothing changes, not even ResizeMode.
        if (window.Content is not FrameworkElement root)
        {
            return;
        }

        if (enabled)
        {
            window.ResizeMode = ResizeMode.CanResizeWithGrip;
            // Enabling twice still leaves only one film, because FindFilm recognises the existing
            // tagged host.
            if (FindFilm(root) is not null)
            {
                return;
            }

            var film = BuildFilm(overlayName);
            MountFilmOver(window, root, film);
        }
        else
        {
            window.ResizeMode = ResizeMode.CanResize;
            UnmountFilm(window);
        }
    }

    private static Border BuildFilm(string overlayName) => new()
    {
        Name = FilmName,
        Background = new SolidColorBrush(FilmColor),
        BorderBrush = new SolidColorBrush(OverlayTheme.DorrovikRed),
        BorderThickness = new Thickness(2),
        Cursor = Cursors.SizeAll,
        Child = new TextBlock
        {
            Text = $"≡  {overlayName}  —  glisser pour déplacer · coin pour redimensionner",
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Colors.White),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8)
        }
    };

    private static void MountFilmOver(Window window, FrameworkElement root, Border film)
    {
        // The content must be cleared first because a WPF element can have only one logical
        // parent.
        window.Content = null;

        var host = new Grid { Tag = root };
        host.Children.Add(root);
        // The film is added second, so it draws over the original content and catches the mouse.
        host.Children.Add(film);

        window.Content = host;
    }

    private static void UnmountFilm(Window window)
    {
        if (window.Content is not Grid host || host.Tag is not FrameworkElement original)
        {
            return;
        }

        // If the content is not a tagged Grid, the method returns early, so disabling only resets
        // ResizeMode.
        host.Children.Remove(original);
        window.Content = null;
        window.Content = original;
    }

    private static Border? FindFilm(FrameworkElement root)
    {
        if (root is not Grid host || host.Tag is not FrameworkElement)
        {
            return null;
        }

        foreach (var child in host.Children)
        {
            if (child is Border border && border.Name == FilmName)
            {
                return border;
            }
        }

        return null;
    }
}
