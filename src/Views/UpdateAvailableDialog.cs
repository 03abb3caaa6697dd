/*
 * Asks whether to download and restart for a new version, showing a summary built from the release
 * notes HTML and a link to the full notes. Show returns true only for the primary button; the
 * secondary button or closing the window gives false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using Keyboardinator.Services;

namespace Keyboardinator.Views;

public partial class UpdateAvailableDialog : Window
{
    private readonly string _releaseNotesUrl;

    public UpdateAvailableDialog(string version, string? releaseNotesHtml, string releaseNotesUrl)
    {
        InitializeComponent();
        AppThemeService.Apply(Resources);
        NativeWindowThemeService.ApplyTitleBar(this, AppThemeService.UseLightTheme());
        _releaseNotesUrl = releaseNotesUrl;

        TitleText.Text = $"Version {version} is available. Download and restart now?";
        // new Uri throws when releaseNotesUrl is not a valid absolute URI, so the caller must pass
        // one.
        ReleaseNotesLink.NavigateUri = new Uri(releaseNotesUrl);

        var summary = AppUpdateService.BuildReleaseNotesSummary(releaseNotesHtml);
        if (string.IsNullOrWhiteSpace(summary))
        {
            SummaryHeading.Visibility = Visibility.Collapsed;
            SummaryText.Text = "Open the release notes to see what changed in this version.";
            // FindResource throws when the key is missing; Apply has just stored MutedInk in this
            // window's resources.
            SummaryText.Foreground = (Brush)FindResource("MutedInk");
        }
        else
        {
            SummaryText.Text = summary;
        }

        Loaded += (_, _) => PrimaryButton.Focus();
    }

    public static bool Show(Window? owner, string version, string? releaseNotesHtml, string releaseNotesUrl)
    {
        var dialog = new UpdateAvailableDialog(version, releaseNotesHtml, releaseNotesUrl)
        {
            Owner = owner
        };

        return dialog.ShowDialog() == true;
    }

    private void ReleaseNotesLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute lets the system open the URL with its default handler, because .NET
            // Core defaults this to false.
            Process.Start(new ProcessStartInfo(_releaseNotesUrl)
            {
                UseShellExecute = true
            });
        }
        catch
        {
            // Opening the release notes is best-effort.
        }

        // Marked handled even after a failure, so the Hyperlink does not try to navigate on its
        // own.
        e.Handled = true;
    }

    private void PrimaryButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void SecondaryButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
