using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GardaBex.Overlays;

/// <summary>
/// Topmost diagnosis for the live overlays: WPF's Topmost can stay true while Windows has dropped
/// the window out of the topmost band (e.g. behind a fullscreen game), so the native style is read.
/// </summary>
public static class OverlayWindowDiagnostics
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOPMOST = 0x0008;
    private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010, SWP_SHOWWINDOW = 0x0040;
    private static readonly IntPtr HWND_TOPMOST = new(-1);

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    /// <summary>One-line state of the window: handle, visibility, topmost (WPF and native), bounds.</summary>
    public static string Describe(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        var hwnd = new WindowInteropHelper(window).Handle;
        var nativeTopmost = hwnd != IntPtr.Zero && (GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0;
        return $"hwnd=0x{hwnd.ToInt64():X} visible={window.IsVisible} state={window.WindowState} " +
               $"topmost(wpf)={window.Topmost} topmost(win32)={nativeTopmost} " +
               $"foreground={hwnd != IntPtr.Zero && GetForegroundWindow() == hwnd} " +
               $"pos={window.Left:0},{window.Top:0} size={window.ActualWidth:0}x{window.ActualHeight:0} opacity={window.Opacity:0.##}";
    }

    /// <summary>
    /// Puts the window back in the topmost band when it had lost it; true when that was needed.
    /// </summary>
    public static bool ReassertTopmost(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == IntPtr.Zero || !window.IsVisible) return false;
        if (window.Topmost && (GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0) return false;
        // Toggling the property makes WPF re-apply it; SetWindowPos raises the window without focus.
        window.Topmost = false;
        window.Topmost = true;
        SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
        return true;
    }
}
