/*
 * Runs the app's update flow against a Velopack feed. A silent check fired shortly after startup
 * and a check the user asks for share one path: gate on a coordinator, resolve the feed URL, check
 * the feed, show the release notes, download with a progress window, then offer a restart.
 * isUserInitiated decides whether quiet outcomes, such as nothing new, not configured or a
 * failure, get a message box. An available update is always offered. After each await the code
 * rechecks owner.IsVisible, so no dialog opens once the owner window has closed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Keyboardinator.Views;
using Velopack;

namespace Keyboardinator.Services;

internal static class AppUpdateRunner
{
    public static async Task CheckForUpdatesAfterDelayAsync(Window owner)
    {
        // Waits two seconds, then runs a check with isUserInitiated false, so only an available or
        // pending update reaches the user.
        await Task.Delay(TimeSpan.FromSeconds(2));
        await CheckForUpdatesAsync(owner, isUserInitiated: false);
    }

    public static async Task CheckForUpdatesAsync(Window owner, bool isUserInitiated)
    {
        // Returns before the try block when another check already holds the coordinator, so Leave
        // in the finally runs only for a caller that actually entered.
        if (!await AppUpdateCoordinator.TryEnterAsync())
        {
            if (isUserInitiated)
            {
                KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "Another update check is already running.", "OK");
            }

            return;
        }

        try
        {
            var updateUrl = AppUpdateService.GetUpdateUrl();
            if (string.IsNullOrWhiteSpace(updateUrl))
            {
                if (isUserInitiated)
                {
                    KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "Updates are not configured for this build.", "OK");
                }

                return;
            }

            var manager = new UpdateManager(updateUrl);
            // Velopack reports not installed when the process is not running from a Velopack
            // install, and no update is attempted then.
            if (!manager.IsInstalled)
            {
                if (isUserInitiated)
                {
                    KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "Updates are available after Keyboardinator is installed.", "OK");
                }

                return;
            }

            // An update downloaded earlier but not yet applied skips the feed request and goes
            // straight to the restart prompt.
            var pendingUpdate = manager.UpdatePendingRestart;
            if (pendingUpdate is not null)
            {
                PromptToRestartAfterUpdate(owner, manager, pendingUpdate, "An update is ready. Restart Keyboardinator to finish updating?", isUserInitiated);
                return;
            }

            var update = await manager.CheckForUpdatesAsync();
            if (update is null)
            {
                if (isUserInitiated)
                {
                    KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "Keyboardinator is up to date.", "OK");
                }

                return;
            }

            // The owner may have closed while the feed request was awaited, so the flow stops here
            // instead of opening dialogs on a hidden window.
            if (!owner.IsVisible)
            {
                return;
            }

            var version = update.TargetFullRelease.Version.ToString();
            var releaseNotesUrl = AppUpdateService.GetReleaseNotesUrl(updateUrl);
            if (!UpdateAvailableDialog.Show(owner, version, update.TargetFullRelease.NotesHTML, releaseNotesUrl))
            {
                return;
            }

            // A false result means the download helper has already shown its own error, so this
            // just stops; the visibility check covers the owner closing during the download.
            if (!await DownloadUpdateWithProgressAsync(owner, manager, update, version) || !owner.IsVisible)
            {
                return;
            }

            PromptToRestartAfterUpdate(owner, manager, update, $"Version {version} is ready. Restart Keyboardinator to finish updating?", isUserInitiated);
        }
        catch
        {
            // Any exception from the URL lookup, the feed check or the dialogs lands here, and
            // background checks end silently.
            if (isUserInitiated && owner.IsVisible)
            {
                KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "We couldn't check for updates. Check your connection and try again.", "OK");
            }
        }
        finally
        {
            // Runs on every path after a successful enter, including early returns and exceptions,
            // so a later check can enter again.
            AppUpdateCoordinator.Leave();
        }
    }

    private static async Task<bool> DownloadUpdateWithProgressAsync(
        Window owner,
        UpdateManager manager,
        UpdateInfo update,
        string version)
    {
        // The progress window is shown with Show rather than ShowDialog, so this method keeps
        // running and awaits the download while the bar updates.
        var progressDialog = new UpdateProgressDialog($"Downloading version {version}...")
        {
            Owner = owner
        };

        progressDialog.Show();

        try
        {
            // Velopack reports a percentage through this callback, possibly off the UI thread, so
            // each value is marshalled to the dialog's dispatcher before it touches the dialog.
            await manager.DownloadUpdatesAsync(update, progress =>
            {
                progressDialog.Dispatcher.Invoke(() => progressDialog.SetProgress(progress));
            });

            return true;
        }
        catch
        {
            if (owner.IsVisible)
            {
                KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "We couldn't download the update. Check your connection and try again.", "OK");
            }

            return false;
        }
        finally
        {
            // The user may already have closed the progress window, so it is closed here only if
            // still visible, after success and failure alike.
            if (progressDialog.IsVisible)
            {
                progressDialog.Close();
            }
        }
    }

    private static void PromptToRestartAfterUpdate(
        Window owner,
        UpdateManager manager,
        VelopackAsset update,
        string message,
        bool showDeferredMessage)
    {
        if (!owner.IsVisible)
        {
            return;
        }

        var shouldRestart = KeyboardinatorDialog.Show(owner, "Keyboardinator update", message, "Restart now", "Not now");

        if (shouldRestart)
        {
            // Hands the asset to Velopack, which applies it and restarts the app; the return skips
            // the deferred message.
            manager.ApplyUpdatesAndRestart(update);
            return;
        }

        // Only user-initiated checks confirm a postponed restart; a background prompt answered
        // with Not now ends silently.
        if (showDeferredMessage)
        {
            KeyboardinatorDialog.ShowMessage(owner, "Keyboardinator update", "The update is ready and will be applied after you restart Keyboardinator.", "OK");
        }
    }
}
