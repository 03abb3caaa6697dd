using System.Diagnostics;
using System.Windows;

namespace Keyboardinator.Views
{
    public partial class AboutDialog : Window
    {
        private const string PrivacyUrl = "https://product-site.example/privacy";
        private const string TermsUrl = "https://product-site.example/terms";
        private const string LicenseUrl = "https://product-site.example/license";

        public AboutDialog()
        {
            InitializeComponent();
            Services.AppThemeService.Apply(Resources);
            Services.NativeWindowThemeService.ApplyTitleBar(this, Services.AppThemeService.UseLightTheme());

            VersionText.Text = "Version " + Services.AppUpdateService.DisplayVersion;
            CopyrightText.Text = $"(c) {DateTime.Now.Year} Alex Sample. All rights reserved.";

            Loaded += (_, _) => CloseButton.Focus();
        }

        private void PrivacyButton_Click(object sender, RoutedEventArgs e) => OpenLink(PrivacyUrl);

        private void TermsButton_Click(object sender, RoutedEventArgs e) => OpenLink(TermsUrl);

        private void LicenseButton_Click(object sender, RoutedEventArgs e) => OpenLink(LicenseUrl);

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void OpenLink(string url)
        {
            try
            {
                // UseShellExecute passes the URL to the shell, which opens it with the default
                // browser instead of trying to start it as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                KeyboardinatorDialog.ShowMessage(this, "About Keyboardinator", "We couldn't open the link.", "OK");
            }
        }
    }
}
