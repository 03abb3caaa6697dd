/*
 * Chooses one of two fixed brush palettes from the Windows per-user app theme setting and writes
 * its colors into a ResourceDictionary. GetSystemTheme reads the registry and falls back to dark
 * on any failure, and UseLightTheme turns that into a bool for callers such as the title-bar
 * helper. Apply walks the chosen palette and passes each key and hex color to SetBrushColor, which
 * recolors an existing unfrozen brush or stores a new one. The dialogs call Apply on their own
 * Resources right after InitializeComponent, before they read any of these brush keys.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace Keyboardinator.Services;

/// <summary>Detects the Windows app light/dark preference and applies the shared brush palette.</summary>
internal static class AppThemeService
{
    private const string PersonalizeRegistryPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    /// <summary>
    /// Both palettes hold the same keys, so applying either one overwrites every brush the other
    /// sets; a key added to only one of them would keep its previous color after a switch. Values
    /// are #RRGGBB strings, which ColorConverter reads as fully opaque.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> DarkPalette = new Dictionary<string, string>
    {
        ["WindowBackground"] = "#0E141D",
        ["Ink"] = "#F8FAFC",
        ["MutedInk"] = "#AAB4C4",
        ["DimInk"] = "#AAB4C4",
        ["Panel"] = "#111821",
        ["PanelSoft"] = "#171E29",
        ["PanelLift"] = "#1D2633",
        ["BorderSoft"] = "#2B3442",
        ["ButtonBackground"] = "#202938",
        ["ButtonBorder"] = "#354153",
        ["ButtonHoverBackground"] = "#273245",
        ["ButtonHoverBorder"] = "#435066",
        ["ButtonPressedBackground"] = "#182231",
        ["ButtonPressedBorder"] = "#52627B",
        ["Accent"] = "#0078D4",
        ["AccentHot"] = "#1499F3",
        ["FocusRing"] = "#60CDFF",
        ["AccentText"] = "#4FC3F7",
        ["AccentButtonBackground"] = "#005FA3",
        ["AccentButtonHover"] = "#006CBF",
        ["AccentButtonPressed"] = "#004F8A",
        ["InputBackground"] = "#0B1020",
        ["InputBorder"] = "#354153",
        ["InputHoverBorder"] = "#52627B",
        ["InputSelection"] = "#005FA3",
        ["ScrollTrack"] = "#111821",
        ["ScrollThumb"] = "#52627B",
        ["ScrollThumbHover"] = "#6B7C90",
        ["LinkText"] = "#4FC3F7",
        ["DangerBrush"] = "#F87171",
        ["SuccessBrush"] = "#4ADE80"
    };

    private static readonly IReadOnlyDictionary<string, string> LightPalette = new Dictionary<string, string>
    {
        ["WindowBackground"] = "#F3F6FA",
        ["Ink"] = "#111827",
        ["MutedInk"] = "#4B5563",
        ["DimInk"] = "#5F6B7A",
        ["Panel"] = "#FFFFFF",
        ["PanelSoft"] = "#FFFFFF",
        ["PanelLift"] = "#EEF3F8",
        ["BorderSoft"] = "#C7D2E1",
        ["ButtonBackground"] = "#FFFFFF",
        ["ButtonBorder"] = "#B8C4D4",
        ["ButtonHoverBackground"] = "#EEF3F8",
        ["ButtonHoverBorder"] = "#8CA0B8",
        ["ButtonPressedBackground"] = "#E2E8F0",
        ["ButtonPressedBorder"] = "#6B7C90",
        ["Accent"] = "#006FB9",
        ["AccentHot"] = "#005FA3",
        ["FocusRing"] = "#005FB8",
        ["AccentText"] = "#075985",
        ["AccentButtonBackground"] = "#005FA3",
        ["AccentButtonHover"] = "#006CBF",
        ["AccentButtonPressed"] = "#004F8A",
        ["InputBackground"] = "#FFFFFF",
        ["InputBorder"] = "#B8C4D4",
        ["InputHoverBorder"] = "#6B7C90",
        ["InputSelection"] = "#CFE8FF",
        ["ScrollTrack"] = "#EEF3F8",
        ["ScrollThumb"] = "#8CA0B8",
        ["ScrollThumbHover"] = "#6B7C90",
        ["LinkText"] = "#075985",
        ["DangerBrush"] = "#B91C1C",
        ["SuccessBrush"] = "#15803D"
    };

    /// <summary>
    /// A zero value, a missing value (the default 0 comes back), a missing key (GetValue returns
    /// null) or a non-integer value all give Dark; only a nonzero integer gives Light.
    /// </summary>
    public static AppTheme GetSystemTheme()
    {
        try
        {
            return Registry.GetValue(PersonalizeRegistryPath, "AppsUseLightTheme", 0) is int value && value != 0
                ? AppTheme.Light
                : AppTheme.Dark;
        }
        catch
        {
            // A failed registry read falls back to the dark palette instead of letting the
            // exception reach window construction.
            return AppTheme.Dark;
        }
    }

    public static bool UseLightTheme()
    {
        return GetSystemTheme() == AppTheme.Light;
    }

    public static void Apply(ResourceDictionary resources)
    {
        // The registry is read again on each call, so each window uses the setting that is current
        // when it is built.
        var palette = UseLightTheme() ? LightPalette : DarkPalette;

        foreach (var (resourceKey, color) in palette)
        {
            SetBrushColor(resources, resourceKey, color);
        }
    }

    public static void SetBrushColor(ResourceDictionary resources, string resourceKey, string color)
    {
        if (ColorConverter.ConvertFromString(color) is not Color solidColor)
        {
            return;
        }

        // Setting Color on the existing brush object updates every control that already holds that
        // brush, without reassigning the resource.
        if (resources[resourceKey] is SolidColorBrush { IsFrozen: false } brush)
        {
            brush.Color = solidColor;
            return;
        }

        // A missing or frozen brush cannot be updated in place, so the resource is replaced.
        resources[resourceKey] = new SolidColorBrush(solidColor);
    }
}
