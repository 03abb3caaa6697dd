using Keyboardinator.Services;
using Xunit;

namespace Keyboardinator.Tests;

public sealed class AppUpdateTests : IDisposable
{
    private const string UpdateUrlVariable = "KEYBOARDINATOR_UPDATE_URL";
    private const string ReleaseNotesUrlVariable = "KEYBOARDINATOR_RELEASE_NOTES_URL";

    private readonly string? _savedUpdateUrl = Environment.GetEnvironmentVariable(UpdateUrlVariable);
    private readonly string? _savedReleaseNotesUrl = Environment.GetEnvironmentVariable(ReleaseNotesUrlVariable);

    public AppUpdateTests()
    {
        Environment.SetEnvironmentVariable(UpdateUrlVariable, null);
        Environment.SetEnvironmentVariable(ReleaseNotesUrlVariable, null);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(UpdateUrlVariable, _savedUpdateUrl);
        Environment.SetEnvironmentVariable(ReleaseNotesUrlVariable, _savedReleaseNotesUrl);
    }

    [Fact]
    public void BuildReleaseNotesSummary_KeepsThreeDecodedLinesWithoutTheAppNameHeading()
    {
        var html = "<h2>Keyboardinator 1.4.2</h2>\r\n<ul><li>Faster &amp; <b>smaller</b></li>\r\n<li>Fix   the\r\n  overlay</li></ul>"
                   + "<p>Works on every monitor<br/>Quieter updates</p><p>Fourth line</p>";

        var summary = AppUpdateService.BuildReleaseNotesSummary(html);

        Assert.Equal(
            string.Join(Environment.NewLine, "- Faster & smaller", "- Fix the", "- overlay"),
            summary);
        Assert.Equal(
            string.Join(Environment.NewLine, "- Works on every monitor", "- Quieter updates", "- Fourth line"),
            AppUpdateService.BuildReleaseNotesSummary("<p>Works on every monitor<br/>Quieter updates</p><p>Fourth line</p>"));
        Assert.Equal("", AppUpdateService.BuildReleaseNotesSummary(" "));
    }

    [Fact]
    public void ReleaseNotesUrl_IsDerivedFromTheUpdateUrl()
    {
        Assert.Equal(
            "https://updates.example:8443/release-notes/keyboardinator",
            AppUpdateService.GetReleaseNotesUrl("https://updates.example:8443/feed/win?channel=beta#top"));
        Assert.Equal(AppUpdateService.DefaultReleaseNotesUrl, AppUpdateService.GetReleaseNotesUrl("not a url"));
        Assert.Equal(AppUpdateService.DefaultUpdateUrl, AppUpdateService.GetUpdateUrl());
    }

    [Fact]
    public void EnvironmentVariables_OverrideBothUrls()
    {
        Environment.SetEnvironmentVariable(UpdateUrlVariable, "http://127.0.0.1:9000/feed");
        Environment.SetEnvironmentVariable(ReleaseNotesUrlVariable, "http://127.0.0.1:9000/notes");

        Assert.Equal("http://127.0.0.1:9000/feed", AppUpdateService.GetUpdateUrl());
        Assert.Equal("http://127.0.0.1:9000/notes", AppUpdateService.GetReleaseNotesUrl("https://other.example/feed"));
    }

    [Fact]
    public async Task Coordinator_LetsOneCheckInUntilItLeaves()
    {
        Assert.True(await AppUpdateCoordinator.TryEnterAsync());
        Assert.False(await AppUpdateCoordinator.TryEnterAsync());

        AppUpdateCoordinator.Leave();

        Assert.True(await AppUpdateCoordinator.TryEnterAsync());
        AppUpdateCoordinator.Leave();
    }
}
