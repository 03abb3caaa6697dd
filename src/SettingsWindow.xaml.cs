/*
 * Lets the user edit the application's settings and per-process shortcut tables, and writes them
 * back only when OK is pressed. The constructor reads the current values from `App.Settings` and
 * `App.Shortcuts` and fills the controls. Key-capture handlers and list buttons then update
 * private fields and a working copy of the shortcut tables. `OkButton_Click` copies everything
 * back, applies the startup choice and saves both stores. Cancel assigns nothing, so stored
 * settings stay as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keyboardinator.Services;
using Forms = System.Windows.Forms;

namespace Keyboardinator;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// One row per screen, bound to `MonitorChoices`; the preview sizes are scaled against the
    /// largest screen so the icons show relative size.
    /// </summary>
    private sealed class MonitorEntry
    {
        public required int Index { get; init; }
        public required string DisplayName { get; init; }
        public required string Resolution { get; init; }
        public required string PositionText { get; init; }
        public required string AutomationHelpText { get; init; }
        public required double PreviewWidth { get; init; }
        public required double PreviewHeight { get; init; }
        public required bool IsSelected { get; init; }
    }

    private record ShortcutEntry(string Combo, string ActionName)
    {
        /// <summary>
        /// The list box shows this text for each entry, for example "Ctrl+S  →  Save".
        /// </summary>
        public override string ToString() => $"{Combo}  →  {ActionName}";
    }

    /// <summary>
    /// Starts as the stored hotkey, so OK keeps the old value if the user never presses a key in
    /// the capture box.
    /// </summary>
    private string? _capturedHotkey;
    /// <summary>
    /// Stays null until a non-modifier key is captured, and is reset to null after the combo is
    /// added.
    /// </summary>
    private string? _capturedIgnoreCombo;
    private string? _capturedShortcutCombo;
    /// <summary>
    /// Upper-cased name of the process whose table `ShortcutList` shows; it is empty until a
    /// process is selected or typed.
    /// </summary>
    private string _currentShortcutProcess = "";
    /// <summary>
    /// Working copy keyed by process name; each inner dictionary is copied, so edits reach
    /// `App.Shortcuts` only through `OkButton_Click`.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _editingShortcuts;
    private int _selectedMonitorIndex;

    public SettingsWindow()
    {
        InitializeComponent();
        AppThemeService.Apply(Resources);
        NativeWindowThemeService.ApplyTitleBar(this, AppThemeService.UseLightTheme());

        var settings = ((App)Application.Current).Settings;
        var shortcuts = ((App)Application.Current).Shortcuts;

        _capturedHotkey = settings.ToggleHotkey;
        // Entries whose table is null are dropped; this must run before `PopulateAppProcessCombo`,
        // whose initial selection reads this dictionary.
        _editingShortcuts = shortcuts.Apps
            .Where(kvp => kvp.Value is not null)
            .ToDictionary(kvp => kvp.Key, kvp => new Dictionary<string, string>(kvp.Value));

        PopulateMonitorList(settings);
        PopulateHotkeyField(settings);
        PopulateFadeDelay(settings);
        PopulateZoominatorKeysSetting(settings);
        PopulateStartupSetting();
        PopulateIgnoreList(settings);
        PopulateAppProcessCombo();
    }

    private void PopulateMonitorList(AppSettings settings)
    {
        var screens = Forms.Screen.AllScreens;
        // `Math.Max(1, ...)` keeps the later divisions away from zero.
        var maxWidth = Math.Max(1, screens.Max(screen => screen.Bounds.Width));
        var maxHeight = Math.Max(1, screens.Max(screen => screen.Bounds.Height));
        // A stored index beyond the current screens is pulled into range, e.g. index 3 with two
        // screens becomes 1.
        _selectedMonitorIndex = Math.Clamp(settings.TargetMonitorIndex, 0, screens.Length - 1);

        MonitorChoices.ItemsSource = screens
            .Select((screen, index) => new MonitorEntry
            {
                Index = index,
                DisplayName = screen.Primary ? $"Monitor {index + 1} - Primary" : $"Monitor {index + 1}",
                Resolution = $"{screen.Bounds.Width} x {screen.Bounds.Height}",
                PositionText = $"Position {screen.Bounds.X:+#;-#;0}, {screen.Bounds.Y:+#;-#;0}",
                AutomationHelpText = $"{screen.Bounds.Width} by {screen.Bounds.Height}. Position {screen.Bounds.X}, {screen.Bounds.Y}.",
                PreviewWidth = Math.Clamp(54.0 * screen.Bounds.Width / maxWidth, 28, 54),
                PreviewHeight = Math.Clamp(36.0 * screen.Bounds.Height / maxHeight, 20, 36),
                IsSelected = index == _selectedMonitorIndex
            })
            .ToList();
    }

    private void MonitorChoice_Checked(object sender, RoutedEventArgs e)
    {
        // Only radio buttons whose `Tag` holds an int change the selection; other senders are
        // ignored.
        if (sender is RadioButton { Tag: int index })
        {
            _selectedMonitorIndex = index;
        }
    }

    private void PopulateHotkeyField(AppSettings settings)
    {
        HotkeyCapture.Text = settings.ToggleHotkey;
    }

    private void PopulateFadeDelay(AppSettings settings)
    {
        // A stored delay outside the slider's range is clamped to its nearest end.
        FadeDelaySlider.Value = Math.Clamp(settings.ShortcutFadeDelaySeconds, FadeDelaySlider.Minimum, FadeDelaySlider.Maximum);
        UpdateFadeDelayText();
    }

    private void PopulateZoominatorKeysSetting(AppSettings settings)
    {
        HideZoominatorKeysCheckBox.IsChecked = settings.HideZoominatorKeys;
    }

    private void PopulateStartupSetting()
    {
        LaunchOnStartupCheckBox.IsChecked = StartupService.IsEnabled();
    }

    private void PopulateIgnoreList(AppSettings settings)
    {
        foreach (var combo in settings.IgnoredCombos)
        {
            IgnoreList.Items.Add(combo);
        }
    }

    private void PopulateAppProcessCombo()
    {
        foreach (var key in _editingShortcuts.Keys.OrderBy(k => k))
        {
            AppProcessCombo.Items.Add(key);
        }

        if (AppProcessCombo.Items.Count > 0)
        {
            AppProcessCombo.SelectedIndex = 0;
        }
    }

    private void HotkeyCapture_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Marking the event handled stops the key from being typed into the box as text.
        e.Handled = true;

        // With Alt held, WPF reports `Key.System` and puts the real key in `SystemKey`.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // A modifier on its own is ignored, so the user can hold Ctrl or Alt and the combo is
        // taken when the main key arrives, using the modifiers held at that moment.
        if (HotkeyParser.IsModifierKey(key))
        {
            return;
        }

        _capturedHotkey = HotkeyParser.Format(key, Keyboard.Modifiers);
        HotkeyCapture.Text = _capturedHotkey;
    }

    private void FadeDelaySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        UpdateFadeDelayText();
    }

    private void InfoButton_Click(object sender, RoutedEventArgs e)
    {
        ShowToolTip(sender);
    }

    private void InfoButton_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        ShowToolTip(sender);
    }

    private void InfoButton_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is FrameworkElement { ToolTip: ToolTip tooltip })
        {
            tooltip.IsOpen = false;
        }
    }

    /// <summary>
    /// Opens the sender's tooltip on click or keyboard focus, not just on hover.
    /// </summary>
    private static void ShowToolTip(object sender)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }

        // A tooltip given as plain content is wrapped in a `ToolTip` object once and stored back,
        // so later calls and the lost-focus handler find a `ToolTip` they can close.
        if (element.ToolTip is not ToolTip tooltip)
        {
            tooltip = new ToolTip { Content = element.ToolTip };
            element.ToolTip = tooltip;
        }

        tooltip.PlacementTarget = element;
        tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
        tooltip.IsOpen = true;
    }

    private void UpdateFadeDelayText()
    {
        // `ValueChanged` can fire while the XAML is still loading, before this text block exists.
        if (FadeDelayValueText is null)
        {
            return;
        }

        // Shows at most one decimal, e.g. 1.5 gives "1.5 seconds" and 2.0 gives "2 seconds".
        FadeDelayValueText.Text = $"{FadeDelaySlider.Value:0.#} seconds";
    }

    private void IgnoreCapture_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;

        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (HotkeyParser.IsModifierKey(key))
        {
            return;
        }

        _capturedIgnoreCombo = HotkeyParser.Format(key, Keyboard.Modifiers);
        IgnoreCapture.Text = _capturedIgnoreCombo;
    }

    private void AddIgnore_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_capturedIgnoreCombo))
        {
            return;
        }

        // A combo already in the list is not added twice.
        if (IgnoreList.Items.Contains(_capturedIgnoreCombo))
        {
            return;
        }

        IgnoreList.Items.Add(_capturedIgnoreCombo);
        IgnoreCapture.Text = string.Empty;
        _capturedIgnoreCombo = null;
    }

    private void RemoveIgnore_Click(object sender, RoutedEventArgs e)
    {
        if (IgnoreList.SelectedItem is not null)
        {
            IgnoreList.Items.Remove(IgnoreList.SelectedItem);
        }
    }

    private void AppProcessCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Also fires when `PopulateAppProcessCombo` selects the first entry, which fills the list
        // on open.
        if (AppProcessCombo.SelectedItem is string processName)
        {
            RefreshShortcutList(processName);
        }
    }

    /// <summary>
    /// Covers a process name typed into the editable combo that is not yet in its item list.
    /// </summary>
    private void AppProcessCombo_LostFocus(object sender, RoutedEventArgs e)
    {
        var processName = AppProcessCombo.Text?.Trim();
        if (!string.IsNullOrEmpty(processName))
        {
            RefreshShortcutList(processName);
        }
    }

    private void RefreshShortcutList(string processName)
    {
        // Names are upper-cased before lookup and storage, so "notepad" and "Notepad" both use the
        // key "NOTEPAD".
        _currentShortcutProcess = processName.ToUpperInvariant();
        ShortcutList.Items.Clear();

        if (_editingShortcuts.TryGetValue(_currentShortcutProcess, out var combos))
        {
            foreach (var kvp in combos.OrderBy(k => k.Key))
            {
                ShortcutList.Items.Add(new ShortcutEntry(kvp.Key, kvp.Value));
            }
        }

        // Any half-entered combo or action name is discarded whenever the shown process changes or
        // the list is rebuilt.
        ShortcutComboCapture.Text = string.Empty;
        ShortcutNameText.Text = string.Empty;
        _capturedShortcutCombo = null;
    }

    private void ShortcutComboCapture_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;

        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (HotkeyParser.IsModifierKey(key))
        {
            return;
        }

        _capturedShortcutCombo = HotkeyParser.Format(key, Keyboard.Modifiers);
        ShortcutComboCapture.Text = _capturedShortcutCombo;
    }

    private void AddShortcut_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(_capturedShortcutCombo))
        {
            return;
        }

        var actionName = ShortcutNameText.Text.Trim();
        if (string.IsNullOrEmpty(actionName))
        {
            return;
        }

        // If no process has been shown yet, the text typed in the combo is used instead; with that
        // also empty, nothing is added.
        if (string.IsNullOrEmpty(_currentShortcutProcess))
        {
            var processName = AppProcessCombo.Text?.Trim();
            if (string.IsNullOrEmpty(processName))
            {
                return;
            }

            _currentShortcutProcess = processName.ToUpperInvariant();
        }

        // A new process gets an empty table and an entry in the combo, so it can be selected again
        // later.
        if (!_editingShortcuts.ContainsKey(_currentShortcutProcess))
        {
            _editingShortcuts[_currentShortcutProcess] = new Dictionary<string, string>();
            if (!AppProcessCombo.Items.Contains(_currentShortcutProcess))
            {
                AppProcessCombo.Items.Add(_currentShortcutProcess);
            }
        }

        // Assigning by key replaces the action of an existing combo rather than adding a second
        // row.
        _editingShortcuts[_currentShortcutProcess][_capturedShortcutCombo] = actionName;
        RefreshShortcutList(_currentShortcutProcess);
    }

    private void RemoveShortcut_Click(object sender, RoutedEventArgs e)
    {
        if (ShortcutList.SelectedItem is not ShortcutEntry selected)
        {
            return;
        }

        if (_editingShortcuts.TryGetValue(_currentShortcutProcess, out var combos))
        {
            combos.Remove(selected.Combo);
        }

        // Rebuilding the list also clears the capture and name fields.
        RefreshShortcutList(_currentShortcutProcess);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        var settings = ((App)Application.Current).Settings;
        // These assignments change the shared settings object in memory before the startup call
        // below.
        settings.TargetMonitorIndex = _selectedMonitorIndex;
        settings.ToggleHotkey = _capturedHotkey;
        settings.ShortcutFadeDelaySeconds = Math.Clamp(
            FadeDelaySlider.Value,
            FadeDelaySlider.Minimum,
            FadeDelaySlider.Maximum);
        settings.HideZoominatorKeys = HideZoominatorKeysCheckBox.IsChecked == true;
        settings.IgnoredCombos = IgnoreList.Items.Cast<string>().ToList();

        try
        {
            StartupService.SetEnabled(LaunchOnStartupCheckBox.IsChecked == true);
        }
        catch (Exception ex)
        {
            // On failure the message is shown and the method returns before either save, leaving
            // the dialog open.
            MessageBox.Show(this, ex.Message, "Launch on startup", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        settings.Save();

        var shortcuts = ((App)Application.Current).Shortcuts;
        // Processes whose tables were emptied are dropped from the saved shortcuts.
        shortcuts.Apps = _editingShortcuts
            .Where(kvp => kvp.Value.Count > 0)
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        shortcuts.Save();

        // Setting `DialogResult` closes a window shown with `ShowDialog` and returns true to the
        // caller.
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
