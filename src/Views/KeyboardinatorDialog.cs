/*
 * Shows a themed modal message with a primary button and an optional secondary button. Show
 * returns true only when the primary button is clicked.
 */
using System.Windows;
using Keyboardinator.Services;

namespace Keyboardinator.Views;

public partial class KeyboardinatorDialog : Window
{
    public KeyboardinatorDialog(string title, string message, string primaryButtonText, string? secondaryButtonText)
    {
        InitializeComponent();
        AppThemeService.Apply(Resources);
        NativeWindowThemeService.ApplyTitleBar(this, AppThemeService.UseLightTheme());
        Title = title;
        MessageText.Text = message;
        PrimaryButton.Content = primaryButtonText;
        // The automation name matches the visible text, so assistive tools announce the button
        // label.
        PrimaryButton.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, primaryButtonText);

        // A null or blank label hides the secondary button, and ShowMessage relies on this for a
        // single-button message.
        if (string.IsNullOrWhiteSpace(secondaryButtonText))
        {
            SecondaryButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            SecondaryButton.Content = secondaryButtonText;
            SecondaryButton.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, secondaryButtonText);
        }

        Loaded += (_, _) => PrimaryButton.Focus();
    }

    public static bool Show(Window? owner, string title, string message, string primaryButtonText, string? secondaryButtonText)
    {
        var dialog = new KeyboardinatorDialog(title, message, primaryButtonText, secondaryButtonText)
        {
            Owner = owner
        };

        // ShowDialog returns null when the window is closed without either button, and that counts
        // as false.
        return dialog.ShowDialog() == true;
    }

    public static void ShowMessage(Window? owner, string title, string message, string buttonText)
    {
        _ = Show(owner, title, message, buttonText, null);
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
