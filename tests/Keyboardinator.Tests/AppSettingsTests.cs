using Xunit;

namespace Keyboardinator.Tests;

public class AppSettingsTests
{
    private static string SettingsFile => Path.Combine(TestSetup.DataDir, "settings.json");

    [Fact]
    public void Save_ThenLoad_GivesTheSavedValues()
    {
        var settings = new AppSettings
        {
            TargetMonitorIndex = 2,
            ToggleHotkey = "Ctrl + Alt + K",
            ShortcutFadeDelaySeconds = 4.5,
            HideZoominatorKeys = true,
            IgnoredCombos = new List<string> { "Ctrl + C", "Alt + Tab" }
        };

        settings.Save();
        var loaded = AppSettings.Load();

        Assert.Equal(2, loaded.TargetMonitorIndex);
        Assert.Equal("Ctrl + Alt + K", loaded.ToggleHotkey);
        Assert.Equal(4.5, loaded.ShortcutFadeDelaySeconds);
        Assert.True(loaded.HideZoominatorKeys);
        Assert.Equal(new[] { "Ctrl + C", "Alt + Tab" }, loaded.IgnoredCombos);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    public void Load_WithMissingOrBrokenFile_GivesDefaults(string? content)
    {
        Directory.CreateDirectory(TestSetup.DataDir);
        File.Delete(SettingsFile);
        if (content is not null)
        {
            File.WriteAllText(SettingsFile, content);
        }

        var loaded = AppSettings.Load();
        var defaults = new AppSettings();

        Assert.Equal(defaults.TargetMonitorIndex, loaded.TargetMonitorIndex);
        Assert.Equal(defaults.ToggleHotkey, loaded.ToggleHotkey);
        Assert.Equal(defaults.ShortcutFadeDelaySeconds, loaded.ShortcutFadeDelaySeconds);
        Assert.False(loaded.HideZoominatorKeys);
        Assert.Empty(loaded.IgnoredCombos);
    }
}
