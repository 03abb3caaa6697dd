/*
 * Themed window that shows update download progress; the caller pushes values in through
 * SetProgress.
 */
using System;
using System.Windows;
using Keyboardinator.Services;

namespace Keyboardinator.Views;

public partial class UpdateProgressDialog : Window
{
    public UpdateProgressDialog(string statusText)
    {
        InitializeComponent();
        AppThemeService.Apply(Resources);
        NativeWindowThemeService.ApplyTitleBar(this, AppThemeService.UseLightTheme());
        StatusText.Text = statusText;
    }

    public void SetProgress(int progress)
    {
        // Out-of-range input is clamped: 120 shows 100%, -5 shows 0%.
        var clampedProgress = Math.Clamp(progress, 0, 100);
        DownloadProgress.Value = clampedProgress;
        StatusText.Text = $"Downloading update... {clampedProgress}%";
    }
}
