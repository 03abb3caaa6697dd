/*
 * Runs the app as a WPF program that lives in the notification area. Main lets Velopack handle its
 * startup hooks first, then OnStartup shows the main window, builds a WinForms tray menu and
 * starts an update check without waiting for it. The menu is re-themed light or dark from
 * AppThemeService on each opening, on each right-click of the icon and on system preference
 * changes. ApplyToolStripTheme sets colors, font and item sizes, and the nested renderer paints
 * from the same palette. The main window must exist before the menu is built, because the toggle
 * item reads its state, and OnExit releases the system event handler and the tray icon.
 */
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Keyboardinator;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// STAThread is needed because WPF windows and WinForms menus both run on this thread.
    /// Velopack's Run is called before the App object is built, so its hooks are handled before any
    /// window appears.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        Velopack.VelopackApp.Build().Run();
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }

    /// <summary>
    /// Floors for tray menu items and their font: ApplyToolStripTheme enlarges any item smaller
    /// than 224 by 44 pixels, and CreateContextMenuFont raises a smaller system menu font to 12
    /// points.
    /// </summary>
    private const int MenuItemMinWidth = 224;
    private const int MenuItemMinHeight = 44;
    private const float MenuMinimumFontSizeInPoints = 12f;

    private NotifyIcon _notifyIcon = null!;
    private ContextMenuStrip _contextMenu = null!;
    private ToolStripMenuItem _toggleMenuItem = null!;
    private ToolStripMenuItem _checkForUpdatesItem = null!;
    private MainWindow? _mainWindow;
    /// <summary>
    /// Hold the open About and Feedback dialogs so that a second request activates the existing
    /// one; each dialog's Closed handler resets its field to null.
    /// </summary>
    private Views.AboutDialog? _aboutDialog;
    private Views.FeedbackDialog? _feedbackDialog;

    /// <summary>
    /// Both are loaded when Main constructs the App instance, so they are ready before OnStartup
    /// runs.
    /// </summary>
    public AppSettings Settings { get; } = AppSettings.Load();
    public ShortcutMap Shortcuts { get; } = ShortcutMap.Load();

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);

        // Created before the menu because BuildContextMenu calls RefreshToggleMenuItem, which
        // returns early while _mainWindow is null and would leave the toggle item with no text or
        // image.
        _mainWindow = new MainWindow();
        _mainWindow.DisplayToggled += OnDisplayToggled;
        _mainWindow.Show();

        _contextMenu = BuildContextMenu();
        _notifyIcon = new NotifyIcon
        {
            Text = "Keyboardinator",
            Icon = LoadTrayIcon(),
            Visible = true,
            ContextMenuStrip = _contextMenu
        };
        // OnNotifyIconMouseUp re-themes the menu and refreshes the toggle item before showing it
        // at the cursor.
        _notifyIcon.MouseUp += OnNotifyIconMouseUp;
        // SystemEvents is static, so it keeps a reference to this App until OnExit removes the
        // handler; theme changes reach the menu this way even while it is closed.
        Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;

        // The returned task is discarded, so startup does not wait for the update check.
        _ = Services.AppUpdateRunner.CheckForUpdatesAfterDelayAsync(_mainWindow);
    }

    /// <summary>
    /// Tries three sources in turn: the pack resource, then Assets/tray.ico beside the executable,
    /// then the stock application icon. Any exception from the resource lookup falls through to the
    /// file check.
    /// </summary>
    private static System.Drawing.Icon LoadTrayIcon()
    {
        try
        {
            var stream = System.Windows.Application.GetResourceStream(
                new Uri("pack://application:,,,/Assets/tray.ico"));
            if (stream?.Stream is { } s)
            {
                // The resource stream is disposed once the Icon has been built from it.
                using (s)
                    return new System.Drawing.Icon(s);
            }
        }
        catch
        {
            // fall through to path-based lookup
        }

        var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "tray.ico");
        if (System.IO.File.Exists(path))
            return new System.Drawing.Icon(path);

        return System.Drawing.SystemIcons.Application;
    }

    /// <summary>
    /// Adds items in the order toggle, Settings, Check for updates, Send feedback, About, Quit,
    /// with separators between the groups. The toggle and update items are kept in fields because
    /// their text, image or enabled state change later.
    /// </summary>
    private ContextMenuStrip BuildContextMenu()
    {
        var menu = new ContextMenuStrip();
        ApplyContextMenuTheme(menu);
        // Re-theming on every opening picks up a light/dark switch and refreshes the toggle label,
        // so the menu shows the current theme and display state when it appears.
        menu.Opening += (_, _) =>
        {
            ApplyContextMenuTheme(menu);
            RefreshToggleMenuItem();
        };

        _toggleMenuItem = new ToolStripMenuItem();
        _toggleMenuItem.Click += (_, _) => _mainWindow?.ToggleDisplay();
        RefreshToggleMenuItem();
        menu.Items.Add(_toggleMenuItem);

        menu.Items.Add(new ToolStripSeparator());

        var settingsItem = new ToolStripMenuItem
        {
            Text = "Settings…"
        };
        settingsItem.Click += (_, _) => OpenSettings();
        menu.Items.Add(settingsItem);

        menu.Items.Add(new ToolStripSeparator());

        _checkForUpdatesItem = new ToolStripMenuItem("Check for updates...");
        // The handler is async void, so the finally block in CheckForUpdatesAsync is what restores
        // the item if the check throws.
        _checkForUpdatesItem.Click += async (_, _) => await CheckForUpdatesAsync();
        menu.Items.Add(_checkForUpdatesItem);

        var feedbackItem = new ToolStripMenuItem("Send feedback...");
        feedbackItem.Click += (_, _) => ShowFeedback();
        menu.Items.Add(feedbackItem);

        var aboutItem = new ToolStripMenuItem("About");
        aboutItem.Click += (_, _) => ShowAbout();
        menu.Items.Add(aboutItem);

        menu.Items.Add(new ToolStripSeparator());

        var quitItem = new ToolStripMenuItem("Quit");
        // Shutdown ends the WPF application, which runs OnExit and disposes the tray icon.
        quitItem.Click += (_, _) => Shutdown();
        menu.Items.Add(quitItem);

        return menu;
    }

    /// <summary>
    /// Reads IsDisplayEnabled on each call: enabled gives "Pause display" with a pause image,
    /// disabled gives "Resume display" with a play triangle.
    /// </summary>
    private void RefreshToggleMenuItem()
    {
        if (_toggleMenuItem == null || _mainWindow == null)
        {
            return;
        }

        var isDisplayEnabled = _mainWindow.IsDisplayEnabled;
        _toggleMenuItem.Text = isDisplayEnabled ? "Pause display" : "Resume display";
        // Each call creates a new bitmap, so the previous image is disposed after it has been
        // replaced rather than left for the garbage collector.
        var oldImage = _toggleMenuItem.Image;
        _toggleMenuItem.Image = CreateToggleMenuImage(isDisplayEnabled);
        oldImage?.Dispose();
    }

    /// <summary>
    /// Only a right-button release shows the menu; other buttons are ignored.
    /// </summary>
    private void OnNotifyIconMouseUp(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Right || _contextMenu == null)
        {
            return;
        }

        ApplyContextMenuTheme(_contextMenu);
        RefreshToggleMenuItem();
        _contextMenu.Show(Cursor.Position);
    }

    /// <summary>
    /// Keeps the tray tooltip in step with the display state; for example, enabled false gives
    /// "Keyboardinator paused".
    /// </summary>
    private void OnDisplayToggled(object? sender, bool enabled)
    {
        if (_notifyIcon == null)
        {
            return;
        }

        _notifyIcon.Text = enabled ? "Keyboardinator" : "Keyboardinator paused";
    }

    /// <summary>
    /// Opens settings modally, owned by the main window and centered on the screen under the
    /// cursor, and applies changes only when the dialog returns true.
    /// </summary>
    private void OpenSettings()
    {
        // Captured before the dialog runs, so the shortcut refresh below happens only when
        // HideZoominatorKeys goes from false to true; a change from true to false skips it.
        var previousHideZoominatorKeys = Settings.HideZoominatorKeys;
        var launchScreen = Screen.FromPoint(Cursor.Position);
        var dialog = new SettingsWindow
        {
            Owner = _mainWindow
        };

        CenterOnScreenWhenLoaded(dialog, launchScreen);

        // ShowDialog returns bool?; a null result is treated like a cancel.
        if (dialog.ShowDialog() ?? false)
        {
            _mainWindow?.PositionWindow();
            _mainWindow?.RefreshHotkey();
            if (!previousHideZoominatorKeys && Settings.HideZoominatorKeys)
            {
                _mainWindow?.RefreshZoominatorShortcuts();
            }
        }
    }

    /// <summary>
    /// Does its work on the UI thread, because the menu item it toggles and _mainWindow belong to
    /// that thread.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        if (!Dispatcher.CheckAccess())
        {
            // InvokeAsync yields an operation whose result is the Task of the re-entered call. The
            // first await waits for the dispatch and the second for the check itself, so callers
            // off the UI thread still wait until it completes.
            await await Dispatcher.InvokeAsync(CheckForUpdatesAsync);
            return;
        }

        if (_mainWindow == null)
        {
            return;
        }

        if (_checkForUpdatesItem != null)
        {
            // Disabled during the check so a second click fires no Click; if the menu opens
            // meanwhile, ApplyToolStripTheme paints the item in the disabled color.
            _checkForUpdatesItem.Enabled = false;
        }

        try
        {
            await Services.AppUpdateRunner.CheckForUpdatesAsync(_mainWindow, isUserInitiated: true);
        }
        finally
        {
            // Re-enables the item even when the update check throws.
            if (_checkForUpdatesItem != null)
            {
                _checkForUpdatesItem.Enabled = true;
            }
        }
    }

    /// <summary>
    /// The screen is taken from the cursor before dispatching, so the dialog opens where the user
    /// clicked. Dispatcher.Invoke runs the body synchronously on the UI thread: a visible dialog is
    /// only activated, otherwise a new one is created.
    /// </summary>
    private void ShowAbout()
    {
        var launchScreen = Screen.FromPoint(Cursor.Position);

        Dispatcher.Invoke(() =>
        {
            if (_aboutDialog is { IsVisible: true })
            {
                _aboutDialog.Activate();
                return;
            }

            _aboutDialog = new Views.AboutDialog
            {
                Owner = _mainWindow
            };

            CenterOnScreenWhenLoaded(_aboutDialog, launchScreen);
            // Clearing the field on close lets the next request create a new dialog instead of
            // activating a closed one.
            _aboutDialog.Closed += (_, _) => _aboutDialog = null;
            _aboutDialog.Show();
            _aboutDialog.Activate();
        });
    }

    /// <summary>
    /// Follows the same single-instance flow as ShowAbout, but for the feedback dialog.
    /// </summary>
    private void ShowFeedback()
    {
        var launchScreen = Screen.FromPoint(Cursor.Position);

        Dispatcher.Invoke(() =>
        {
            if (_feedbackDialog is { IsVisible: true })
            {
                _feedbackDialog.Activate();
                return;
            }

            _feedbackDialog = new Views.FeedbackDialog
            {
                Owner = _mainWindow
            };

            CenterOnScreenWhenLoaded(_feedbackDialog, launchScreen);
            _feedbackDialog.Closed += (_, _) => _feedbackDialog = null;
            _feedbackDialog.Show();
            _feedbackDialog.Activate();
        });
    }

    /// <summary>
    /// Manual placement stops WPF from placing the window itself. Centering waits for Loaded
    /// because ActualWidth and ActualHeight are zero before layout, and the DPI transform needs a
    /// presentation source.
    /// </summary>
    private static void CenterOnScreenWhenLoaded(System.Windows.Window window, Screen screen)
    {
        window.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
        window.Loaded += (_, _) => CenterOnScreen(window, screen);
    }

    /// <summary>
    /// Converts the working area from device pixels to WPF units with TransformFromDevice, using a
    /// scale of 1 when no presentation source exists, then centers the window. At 150% scaling M11
    /// is about 0.667, so a 1920x1040 pixel area at the origin becomes 1280x693, and a 400 unit
    /// window gets Left = (1280 - 400) / 2 = 440.
    /// </summary>
    private static void CenterOnScreen(System.Windows.Window window, Screen screen)
    {
        var transform = System.Windows.PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice;
        var dx = transform?.M11 ?? 1;
        var dy = transform?.M22 ?? 1;

        var workingArea = screen.WorkingArea;
        var left = workingArea.Left * dx;
        var top = workingArea.Top * dy;
        var width = workingArea.Width * dx;
        var height = workingArea.Height * dy;

        // Math.Max(0, ...) pins a window larger than the working area to its top-left corner
        // instead of placing it above or left of the screen.
        window.Left = left + Math.Max(0, (width - window.ActualWidth) / 2);
        window.Top = top + Math.Max(0, (height - window.ActualHeight) / 2);
    }

    /// <summary>
    /// Only General and VisualStyle changes re-theme the menu. This event can be raised off the UI
    /// thread, so the work is marshalled through Dispatcher.Invoke.
    /// </summary>
    private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        if (e.Category is Microsoft.Win32.UserPreferenceCategory.General or Microsoft.Win32.UserPreferenceCategory.VisualStyle)
        {
            Dispatcher.Invoke(() =>
            {
                if (_contextMenu != null)
                {
                    ApplyContextMenuTheme(_contextMenu);
                }
            });
        }
    }

    /// <summary>
    /// Builds a palette for the current light or dark theme and applies it to the menu and, through
    /// recursion, to every nested drop-down.
    /// </summary>
    private static void ApplyContextMenuTheme(ContextMenuStrip menu)
    {
        var palette = ContextMenuPalette.Create(Services.AppThemeService.UseLightTheme());
        menu.Renderer = new ThemedContextMenuRenderer(palette);
        ApplyToolStripTheme(menu, palette);
    }

    /// <summary>
    /// Recursive: each ToolStripMenuItem's DropDown is themed with the same palette.
    /// </summary>
    private static void ApplyToolStripTheme(ToolStrip toolStrip, ContextMenuPalette palette)
    {
        toolStrip.BackColor = palette.Background;
        toolStrip.ForeColor = palette.Foreground;
        // The menu is themed on every opening, so a font equal to the one in use is released
        // at once instead of replacing it.
        var font = CreateContextMenuFont();
        if (font.Equals(toolStrip.Font))
            font.Dispose();
        else
            toolStrip.Font = font;
        // 20x20 matches the bitmap from CreateToggleMenuImage, so the toggle image is not
        // rescaled.
        toolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
        toolStrip.Padding = new System.Windows.Forms.Padding(0, 6, 0, 6);
        toolStrip.Renderer = new ThemedContextMenuRenderer(palette);

        foreach (ToolStripItem item in toolStrip.Items)
        {
            item.BackColor = palette.Background;
            // The color is chosen from Enabled at theming time, and theming runs each time the
            // menu opens.
            item.ForeColor = item.Enabled ? palette.Foreground : palette.DisabledForeground;
            item.Margin = System.Windows.Forms.Padding.Empty;

            if (item is ToolStripSeparator separator)
            {
                // Fixed 13 px separator height; OnRenderSeparator draws its line at Height / 2 =
                // 6.
                separator.Height = 13;
            }
            else
            {
                item.Padding = new System.Windows.Forms.Padding(20, 8, 22, 8);
                // Sizes only grow: the larger of the current and preferred sizes is kept, then the
                // minimums apply. For example, a preferred 150x30 item becomes 224x44, and
                // AutoSize is turned off so layout keeps that size.
                var width = Math.Max(item.Width, item.GetPreferredSize(System.Drawing.Size.Empty).Width);
                var height = Math.Max(item.Height, item.GetPreferredSize(System.Drawing.Size.Empty).Height);
                item.AutoSize = false;
                item.Size = new System.Drawing.Size(
                    Math.Max(width, MenuItemMinWidth),
                    Math.Max(height, MenuItemMinHeight));

                if (item is ToolStripMenuItem menuItem)
                {
                    menuItem.AutoToolTip = false;
                    menuItem.DropDown.BackColor = palette.Background;
                    menuItem.DropDown.ForeColor = palette.Foreground;
                    ApplyToolStripTheme(menuItem.DropDown, palette);
                }
            }
        }
    }

    /// <summary>
    /// Uses the system menu font's family and style at no less than 12 points: a 9 pt menu font
    /// gives 12 pt, while a 14 pt one stays at 14. Without a menu font it falls back to generic
    /// sans-serif regular. Each call returns a new Font that the caller owns.
    /// </summary>
    private static System.Drawing.Font CreateContextMenuFont()
    {
        var baseFont = System.Drawing.SystemFonts.MenuFont;
        var size = Math.Max(baseFont?.SizeInPoints ?? MenuMinimumFontSizeInPoints, MenuMinimumFontSizeInPoints);
        var family = baseFont?.FontFamily ?? System.Drawing.FontFamily.GenericSansSerif;
        var style = baseFont?.Style ?? System.Drawing.FontStyle.Regular;
        return new System.Drawing.Font(family, size, style, System.Drawing.GraphicsUnit.Point);
    }

    /// <summary>
    /// Colors for one theme: Create picks the first set when UseLightTheme is true and the second
    /// otherwise. The renderer and ApplyToolStripTheme read from one instance, so a theme change
    /// means a new palette and a new renderer.
    /// </summary>
    private sealed record ContextMenuPalette(System.Drawing.Color Background, System.Drawing.Color Foreground, System.Drawing.Color MutedForeground, System.Drawing.Color DisabledForeground, System.Drawing.Color Border, System.Drawing.Color HoverBackground, System.Drawing.Color PressedBackground, System.Drawing.Color CheckBackground)
    {
        public static ContextMenuPalette Create(bool useLightTheme)
        {
            return useLightTheme
                ? new ContextMenuPalette(
                    System.Drawing.Color.FromArgb(255, 255, 255),
                    System.Drawing.Color.FromArgb(17, 24, 39),
                    System.Drawing.Color.FromArgb(75, 85, 99),
                    System.Drawing.Color.FromArgb(135, 145, 158),
                    System.Drawing.Color.FromArgb(199, 210, 225),
                    System.Drawing.Color.FromArgb(238, 243, 248),
                    System.Drawing.Color.FromArgb(226, 232, 240),
                    System.Drawing.Color.FromArgb(216, 229, 242))
                : new ContextMenuPalette(
                    System.Drawing.Color.FromArgb(31, 31, 31),
                    System.Drawing.Color.FromArgb(248, 250, 252),
                    System.Drawing.Color.FromArgb(138, 147, 165),
                    System.Drawing.Color.FromArgb(108, 117, 131),
                    System.Drawing.Color.FromArgb(71, 71, 71),
                    System.Drawing.Color.FromArgb(48, 48, 48),
                    System.Drawing.Color.FromArgb(58, 58, 58),
                    System.Drawing.Color.FromArgb(43, 52, 66));
        }
    }

    private sealed class ThemedContextMenuColorTable : ProfessionalColorTable
    {
        public ThemedContextMenuColorTable(ContextMenuPalette palette) => Palette = palette;
        public override System.Drawing.Color ToolStripDropDownBackground => Palette.Background;
        public override System.Drawing.Color ImageMarginGradientBegin => Palette.Background;
        public override System.Drawing.Color ImageMarginGradientMiddle => Palette.Background;
        public override System.Drawing.Color ImageMarginGradientEnd => Palette.Background;
        public override System.Drawing.Color MenuBorder => Palette.Border;
        public override System.Drawing.Color MenuItemBorder => Palette.HoverBackground;
        public override System.Drawing.Color MenuItemSelected => Palette.HoverBackground;
        public override System.Drawing.Color MenuItemPressedGradientBegin => Palette.PressedBackground;
        public override System.Drawing.Color MenuItemPressedGradientMiddle => Palette.PressedBackground;
        public override System.Drawing.Color MenuItemPressedGradientEnd => Palette.PressedBackground;
        public override System.Drawing.Color CheckBackground => Palette.CheckBackground;
        public override System.Drawing.Color CheckSelectedBackground => Palette.CheckBackground;
        public override System.Drawing.Color CheckPressedBackground => Palette.PressedBackground;
        public override System.Drawing.Color SeparatorDark => Palette.Border;
        public override System.Drawing.Color SeparatorLight => Palette.Border;

        private ContextMenuPalette Palette { get; }
    }

    /// <summary>
    /// Replaces the professional renderer's painting of the border, item backgrounds, text, submenu
    /// arrows, check marks and horizontal separators with flat shapes in the palette's colors.
    /// </summary>
    private sealed class ThemedContextMenuRenderer(ContextMenuPalette palette) : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using var pen = new System.Drawing.Pen(palette.Border);
            // Width - 1 and Height - 1 keep the right and bottom edges inside the strip, because
            // DrawRectangle's outline reaches one pixel past the given size.
            var bounds = new System.Drawing.Rectangle(0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
            e.Graphics.DrawRectangle(pen, bounds);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Pressed takes precedence over hovered, which takes precedence over the normal
            // background.
            using var brush = new System.Drawing.SolidBrush(e.Item.Pressed
                ? palette.PressedBackground
                : e.Item.Selected
                    ? palette.HoverBackground
                    : palette.Background);
            e.Graphics.FillRectangle(brush, new System.Drawing.Rectangle(System.Drawing.Point.Empty, e.Item.Size));
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            var color = e.Item.Enabled
                ? palette.Foreground
                : palette.DisabledForeground;
            // The text area spans the full item height so that VerticalCenter centers it in the
            // item, while the renderer's horizontal placement is kept.
            var textBounds = new System.Drawing.Rectangle(
                e.TextRectangle.Left,
                0,
                e.TextRectangle.Width,
                e.Item.Height);

            // NoPrefix shows '&' literally instead of as a mnemonic underline; EndEllipsis trims
            // text that doesn't fit on one line.
            var flags = System.Windows.Forms.TextFormatFlags.VerticalCenter
                | System.Windows.Forms.TextFormatFlags.EndEllipsis
                | System.Windows.Forms.TextFormatFlags.SingleLine
                | System.Windows.Forms.TextFormatFlags.NoPrefix;

            TextRenderer.DrawText(e.Graphics, e.Text, e.TextFont, textBounds, color, flags);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            // Draws a right-pointing chevron reaching 4 px above and below the vertical center.
            // With a 12 px wide rectangle, left = Left + max(4, 6 - 2) = Left + 4.
            var center = e.ArrowRectangle.Top + (e.ArrowRectangle.Height / 2);
            var left = e.ArrowRectangle.Left + Math.Max(4, e.ArrowRectangle.Width / 2 - 2);
            var points = new[]
            {
                new System.Drawing.Point(left, center - 4),
                new System.Drawing.Point(left + 4, center),
                new System.Drawing.Point(left, center + 4)
            };

            // e.Item may be null here; only an item known to be disabled gets the disabled color.
            using var pen = new System.Drawing.Pen(e.Item?.Enabled == false
                ? palette.DisabledForeground
                : palette.Foreground, 1.6f)
            {
                StartCap = System.Drawing.Drawing2D.LineCap.Round,
                EndCap = System.Drawing.Drawing2D.LineCap.Round,
                LineJoin = System.Drawing.Drawing2D.LineJoin.Round
            };

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.DrawLines(pen, points);
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // The check box is at most 18 px square and centered in the image area; a 24x20 area
            // gives size 18, a left offset of 3 and a top offset of 1.
            var size = Math.Min(18, Math.Min(e.ImageRectangle.Width, e.ImageRectangle.Height));
            var left = e.ImageRectangle.Left + ((e.ImageRectangle.Width - size) / 2);
            var top = e.ImageRectangle.Top + ((e.ImageRectangle.Height - size) / 2);
            var boxBounds = new System.Drawing.Rectangle(left, top, size, size);
            using (var checkBackground = new System.Drawing.SolidBrush(e.Item.Selected
                ? palette.PressedBackground
                : palette.CheckBackground))
            {
                e.Graphics.FillRectangle(checkBackground, boxBounds);
            }

            using (var border = new System.Drawing.Pen(palette.Border))
            {
                e.Graphics.DrawRectangle(border, boxBounds);
            }

            using var pen = new System.Drawing.Pen(e.Item.Enabled
                ? palette.Foreground
                : palette.DisabledForeground, 2f)
            {
                StartCap = System.Drawing.Drawing2D.LineCap.Round,
                EndCap = System.Drawing.Drawing2D.LineCap.Round,
                LineJoin = System.Drawing.Drawing2D.LineJoin.Round
            };
            // The tick uses fixed offsets inside the box, reaching 14 px right and 12 px down from
            // its top-left corner.
            var checkPoints = new[]
            {
                new System.Drawing.Point(boxBounds.Left + 4, boxBounds.Top + 9),
                new System.Drawing.Point(boxBounds.Left + 7, boxBounds.Top + 12),
                new System.Drawing.Point(boxBounds.Left + 14, boxBounds.Top + 5)
            };
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.DrawLines(pen, checkPoints);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // Vertical separators keep the base rendering; horizontal ones get one border-colored
            // line across the strip's width.
            if (e.Vertical)
            {
                base.OnRenderSeparator(e);
                return;
            }

            var y = e.Item.Height / 2;
            using var pen = new System.Drawing.Pen(palette.Border);
            e.Graphics.DrawLine(pen, 0, y, e.ToolStrip?.Width ?? e.Item.Width, y);
        }
    }

    /// <summary>
    /// Draws a 20x20 image in the theme's foreground color on a transparent background: two bars
    /// while the display is enabled, a right-pointing triangle while it isn't. The caller owns the
    /// bitmap, and RefreshToggleMenuItem disposes the previous one.
    /// </summary>
    private static System.Drawing.Image CreateToggleMenuImage(bool isDisplayEnabled)
    {
        var palette = ContextMenuPalette.Create(Services.AppThemeService.UseLightTheme());
        var bitmap = new System.Drawing.Bitmap(20, 20, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        using var graphics = System.Drawing.Graphics.FromImage(bitmap);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        graphics.Clear(System.Drawing.Color.Transparent);

        using var brush = new System.Drawing.SolidBrush(palette.Foreground);
        if (isDisplayEnabled)
        {
            graphics.FillRectangle(brush, 6f, 4f, 3.5f, 12f);
            graphics.FillRectangle(brush, 11.5f, 4f, 3.5f, 12f);
        }
        else
        {
            var points = new[]
            {
                new System.Drawing.PointF(7f, 4f),
                new System.Drawing.PointF(15f, 10f),
                new System.Drawing.PointF(7f, 16f)
            };
            graphics.FillPolygon(brush, points);
        }

        return bitmap;
    }

    /// <summary>
    /// Removes the static system event handler and disposes the tray icon, which takes it out of
    /// the notification area on exit.
    /// </summary>
    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        _notifyIcon?.Dispose();
        base.OnExit(e);
    }
}
