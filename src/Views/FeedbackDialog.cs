/*
 * Collects a thumbs-up or thumbs-down rating, feedback text, an optional email and an optional
 * screenshot, then sends them through FeedbackService. A screenshot can come from a file browser
 * or from Ctrl+V, where a clipboard bitmap is saved as a temporary PNG or the first supported file
 * in a copied file list is used. Every attachment goes through AttachScreenshotPath, which checks
 * the extension, existence and size before storing the full path in ScreenshotPathBox. One status
 * line shows errors and success, colored with themed brushes. After a successful send the inputs
 * stay locked and Cancel becomes Close.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Keyboardinator.Services;

namespace Keyboardinator.Views;

public partial class FeedbackDialog : Window
{
    /// <summary>
    /// These strings are sent unchanged as the feedback type and also decide which rating button is
    /// highlighted.
    /// </summary>
    private const string ThumbsUp = "thumbs-up";
    private const string ThumbsDown = "thumbs-down";
    /// <summary>
    /// 5 × 1024 × 1024 = 5,242,880 bytes; the check uses &gt;, so a file of exactly this size is
    /// accepted.
    /// </summary>
    private const long MaxScreenshotBytes = 5L * 1024L * 1024L;

    private readonly FeedbackService _feedbackService = new();
    private string _feedbackType = ThumbsUp;

    public FeedbackDialog()
    {
        InitializeComponent();
        // Must run before UpdateFeedbackTypeButtons, which looks up the themed brushes by key.
        AppThemeService.Apply(Resources);
        Loaded += FeedbackDialog_Loaded;

        UpdateFeedbackTypeButtons();
        UpdateAttachmentState();

        if (!_feedbackService.CanSendFeedback)
        {
            ShowError("Feedback is not configured in this build.");
        }
    }

    private void FeedbackDialog_Loaded(object sender, RoutedEventArgs e)
    {
        FeedbackBox.Focus();
    }

    private void ThumbsUpButton_Click(object sender, RoutedEventArgs e)
    {
        _feedbackType = ThumbsUp;
        UpdateFeedbackTypeButtons();
    }

    private void ThumbsDownButton_Click(object sender, RoutedEventArgs e)
    {
        _feedbackType = ThumbsDown;
        UpdateFeedbackTypeButtons();
    }

    private void BrowseScreenshot_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Choose screenshot",
            Filter = "Image files (*.png;*.jpg;*.jpeg;*.webp)|*.png;*.jpg;*.jpeg;*.webp",
            Multiselect = false
        };

        if (dialog.ShowDialog(this) == true)
        {
            AttachScreenshotPath(dialog.FileName);
        }
    }

    /// <summary>
    /// A preview event runs before the focused text box handles the key, so an image paste can be
    /// taken first. Only Ctrl with no other modifier matches. When nothing is attached, Handled
    /// stays false and a normal text paste goes ahead.
    /// </summary>
    private void FeedbackDialog_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.V || Keyboard.Modifiers != ModifierKeys.Control)
        {
            return;
        }

        if (TryAttachClipboardImage())
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Returns true when the key press should be swallowed, which includes the error case.
    /// </summary>
    private bool TryAttachClipboardImage()
    {
        try
        {
            if (Clipboard.ContainsImage())
            {
                var image = Clipboard.GetImage();
                if (image is null)
                {
                    return false;
                }

                AttachScreenshotPath(SaveClipboardImage(image));
                return true;
            }

            // Non-image entries are skipped and the first supported one is used; it still counts
            // as handled even if AttachScreenshotPath then rejects it as missing or too large.
            if (Clipboard.ContainsFileDropList())
            {
                foreach (var item in Clipboard.GetFileDropList())
                {
                    if (!string.IsNullOrWhiteSpace(item) && IsSupportedImageFile(item))
                    {
                        AttachScreenshotPath(item);
                        return true;
                    }
                }
            }
        }
        catch
        {
            ShowError("Keyboardinator couldn't read the image from the clipboard.");
            // Returning true stops the failed Ctrl+V from also pasting into the focused text box.
            return true;
        }

        return false;
    }

    private static string SaveClipboardImage(BitmapSource image)
    {
        // CreateDirectory does nothing when the folder already exists.
        var folder = Path.Combine(Path.GetTempPath(), "Keyboardinator", "Feedback");
        Directory.CreateDirectory(folder);

        var path = Path.Combine(folder, $"feedback-screenshot-{DateTime.UtcNow:yyyyMMdd-HHmmss}.png");
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));

        // The using declaration closes the stream when the method returns, after Save has written
        // the PNG.
        using var stream = File.Create(path);
        encoder.Save(stream);
        return path;
    }

    /// <summary>
    /// Checks run in order: extension, existence, then size. Any failure shows an error and leaves
    /// the current attachment unchanged.
    /// </summary>
    private void AttachScreenshotPath(string path)
    {
        if (!IsSupportedImageFile(path))
        {
            ShowError("Screenshot must be a PNG, JPEG, or WebP image.");
            return;
        }

        var fileInfo = new FileInfo(path);
        if (!fileInfo.Exists)
        {
            ShowError("The screenshot file could not be found.");
            return;
        }

        if (fileInfo.Length > MaxScreenshotBytes)
        {
            ShowError("Screenshot must be 5 MB or smaller.");
            return;
        }

        ScreenshotPathBox.Text = fileInfo.FullName;
        UpdateAttachmentState();
        ClearStatus();
    }

    /// <summary>
    /// Only the extension is checked, case-insensitively, so "Shot.PNG" passes; a path with no
    /// extension gives "" and fails.
    /// </summary>
    private static bool IsSupportedImageFile(string path)
    {
        var extension = Path.GetExtension(path);
        return string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".webp", StringComparison.OrdinalIgnoreCase);
    }

    private void RemoveScreenshot_Click(object sender, RoutedEventArgs e)
    {
        ScreenshotPathBox.Text = "";
        UpdateAttachmentState();
    }

    /// <summary>
    /// The email and screenshot path are trimmed and sent even when they are empty. The sent flag
    /// lets finally restore the controls only after a failure or exception; the return inside the
    /// success branch still runs finally, so without the flag the locked state would be undone.
    /// </summary>
    private async void SendButton_Click(object sender, RoutedEventArgs e)
    {
        var feedback = FeedbackBox.Text.Trim();
        if (feedback.Length == 0)
        {
            ShowError("Enter feedback before sending.");
            FeedbackBox.Focus();
            return;
        }

        var sent = false;
        SetBusy(isBusy: true);
        try
        {
            var result = await _feedbackService.SendAsync(new FeedbackRequest(
                _feedbackType,
                feedback,
                EmailBox.Text.Trim(),
                ScreenshotPathBox.Text.Trim()));

            if (result.IsSent)
            {
                sent = true;
                ShowSuccess(result.Message);
                SendButton.IsEnabled = false;
                SendButton.Content = "Sent";
                FeedbackBox.IsEnabled = false;
                EmailBox.IsEnabled = false;
                ThumbsUpButton.IsEnabled = false;
                ThumbsDownButton.IsEnabled = false;
                ScreenshotPathBox.IsEnabled = false;
                RemoveScreenshotButton.IsEnabled = false;
                // SetBusy(true) disabled Cancel, so it is turned back on here as the only way to
                // leave.
                CancelButton.IsEnabled = true;
                CancelButton.Content = "Close";
                CancelButton.Focus();
                return;
            }

            ShowError(result.Message);
        }
        catch
        {
            ShowError("Feedback could not be sent. Check your connection and try again.");
        }
        finally
        {
            if (!sent)
            {
                SetBusy(isBusy: false);
            }
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void SetBusy(bool isBusy)
    {
        // Send stays disabled when the service reports that feedback cannot be sent.
        SendButton.IsEnabled = !isBusy && _feedbackService.CanSendFeedback;
        CancelButton.IsEnabled = !isBusy;
        FeedbackBox.IsEnabled = !isBusy;
        EmailBox.IsEnabled = !isBusy;
        ThumbsUpButton.IsEnabled = !isBusy;
        ThumbsDownButton.IsEnabled = !isBusy;
        ScreenshotPathBox.IsEnabled = !isBusy;
        // Uses the same rule as UpdateAttachmentState, so Remove is enabled only when a path is
        // present.
        RemoveScreenshotButton.IsEnabled = !isBusy && !string.IsNullOrWhiteSpace(ScreenshotPathBox.Text);
        SendButton.Content = isBusy ? "Sending..." : "Send feedback";
    }

    private void UpdateFeedbackTypeButtons()
    {
        ApplyFeedbackTypeButtonState(ThumbsUpButton, string.Equals(_feedbackType, ThumbsUp, StringComparison.Ordinal));
        ApplyFeedbackTypeButtonState(ThumbsDownButton, string.Equals(_feedbackType, ThumbsDown, StringComparison.Ordinal));
    }

    private void ApplyFeedbackTypeButtonState(Button button, bool isSelected)
    {
        // The selected rating uses the accent background and border, and the other button uses the
        // plain button colors.
        button.Background = FindBrush(isSelected ? "AccentButtonBackground" : "ButtonBackground");
        button.Foreground = FindBrush("Ink");
        button.BorderBrush = FindBrush(isSelected ? "AccentHot" : "ButtonBorder");
    }

    private void UpdateAttachmentState()
    {
        RemoveScreenshotButton.IsEnabled = !string.IsNullOrWhiteSpace(ScreenshotPathBox.Text);
    }

    private void ShowError(string message)
    {
        StatusText.Foreground = FindBrush("DangerBrush");
        StatusText.Text = message;
        StatusText.Visibility = Visibility.Visible;
    }

    private void ShowSuccess(string message)
    {
        StatusText.Foreground = FindBrush("SuccessBrush");
        // An empty or whitespace message from the service falls back to a default text.
        StatusText.Text = string.IsNullOrWhiteSpace(message) ? "Feedback sent." : message;
        StatusText.Visibility = Visibility.Visible;
    }

    private void ClearStatus()
    {
        StatusText.Text = "";
        StatusText.Visibility = Visibility.Collapsed;
    }

    private Brush FindBrush(string key)
    {
        // TryFindResource searches this window's resources and then up the tree; a missing key
        // gives a transparent brush instead of null.
        return TryFindResource(key) as Brush ?? Brushes.Transparent;
    }
}
