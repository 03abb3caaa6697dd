/*
 * Colours a WPF window's native title bar for the light or dark theme through DWM window
 * attributes. Those attributes need a window handle, so ApplyTitleBar applies them at once when
 * the handle exists and otherwise waits for SourceInitialized, the first point at which a handle
 * is available.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Keyboardinator.Services;

internal static class NativeWindowThemeService
{
    /// <summary>
    /// Both dark-mode attribute ids are set because the id differs between Windows builds; return
    /// codes are ignored, so the one a build does not recognise has no effect.
    /// </summary>
    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int DwmwaUseImmersiveDarkModeBefore20H1 = 19;
    /// <summary>
    /// Caption and text colour attributes are honoured only on newer Windows builds; elsewhere
    /// these calls change nothing.
    /// </summary>
    private const int DwmwaCaptionColor = 35;
    private const int DwmwaTextColor = 36;

    /// <summary>
    /// Colours given as COLORREF values in ints, for the caption background and text of each theme.
    /// </summary>
    private const int DarkCaptionColor = 0x00221912;
    private const int DarkTextColor = 0x00FCFAF8;
    private const int LightCaptionColor = 0x00FAF8F7;
    private const int LightTextColor = 0x0037291F;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

    public static void ApplyTitleBar(Window window, bool useLightTheme)
    {
        var helper = new WindowInteropHelper(window);
        if (helper.Handle != IntPtr.Zero)
        {
            ApplyTitleBarCore(window, useLightTheme);
            return;
        }

        // Waits until the window handle exists; the handler applies the useLightTheme value passed
        // to this call.
        window.SourceInitialized += (_, _) => ApplyTitleBarCore(window, useLightTheme);
    }

    private static void ApplyTitleBarCore(Window window, bool useLightTheme)
    {
        var helper = new WindowInteropHelper(window);
        if (helper.Handle == IntPtr.Zero)
        {
            return;
        }

        // 1 turns dark mode on and 0 turns it off; each value goes by reference with its 4-byte
        // size, as DWM expects.
        var useDark = useLightTheme ? 0 : 1;
        DwmSetWindowAttribute(helper.Handle, DwmwaUseImmersiveDarkMode, ref useDark, Marshal.SizeOf<int>());
        DwmSetWindowAttribute(helper.Handle, DwmwaUseImmersiveDarkModeBefore20H1, ref useDark, Marshal.SizeOf<int>());

        var captionColor = useLightTheme ? LightCaptionColor : DarkCaptionColor;
        var textColor = useLightTheme ? LightTextColor : DarkTextColor;
        DwmSetWindowAttribute(helper.Handle, DwmwaCaptionColor, ref captionColor, Marshal.SizeOf<int>());
        DwmSetWindowAttribute(helper.Handle, DwmwaTextColor, ref textColor, Marshal.SizeOf<int>());
    }
}
